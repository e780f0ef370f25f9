/*
 * Provides a minimal platform domain. A session groups an instrument, a plate layout and a
 * protocol. The protocol and the layout are plain lists, and the instrument only records whether
 * an incubator is installed.
 */
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Domain
{
  public interface IProtocolStep
  {
  }

  public class Protocol
  {
    public List<IProtocolStep> Steps { get; } = new();
  }

  public class PlateLayout
  {
    public List<string> Wells { get; } = new();
  }

  public class Instrument
  {
    private bool _incubatorInstalled;

    public Instrument(bool incubatorInstalled)
    {
      _incubatorInstalled = incubatorInstalled;
    }

    public bool IsIncubatorInstalled()
    {
      return _incubatorInstalled;
    }
  }

  public class Session
  {
    public Instrument Instrument { get; set; }
    public PlateLayout PlateLayout { get; set; }
    public Protocol Protocol { get; set; }
  }
}
