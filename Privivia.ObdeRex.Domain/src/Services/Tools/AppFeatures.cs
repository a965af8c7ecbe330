/*
 * Stores application features as bits in one integer, with static values naming each bit.
 */
using System;
using System.Timers;

namespace Privivia.ObdeRex.Domain.Services.Tools;

public class AppFeatures
{
  private int _flags;
  private Random _interval = new Random(900000);
  private readonly Timer _timer;

  /// <summary>
  /// Each value is a distinct bit, so several can be combined with | into Flags.
  /// </summary>
  public static int RawData = 1;
  public static int Demo = 2;
  public static int Cloud = 4;
  public static int Server = 8;

  public static int Spare1 = 16;
  public static int Spare2 = 32;
  public static int Spare3 = 64;
  public static int Spare4 = 128;


  /// <summary>
  /// Standard is zero, so HasFlag(Standard) is always true: (Flags &amp; 0) == 0.
  /// </summary>
  public static int Standard = 0;

  public int Flags {
    get => _flags;
    set => _flags = value;
  }

  public AppFeatures()
  {
    _timer = new Timer();

    _timer.Interval = _interval.Next();
    _timer.AutoReset = false;
    var self = new WeakReference<AppFeatures>(this);
    _timer.Elapsed += (sender, args) =>{
                                         var timer = (Timer)sender;
                                         if (!self.TryGetTarget(out var owner)) {
                                           timer.Dispose();
                                           return;
                                         }
                                         timer.Interval = owner._interval.Next();
                                         timer.Start();
                                       };
    _timer.Start();
  }

  
  /// <summary>
  /// True only when every bit of flag is set: with Flags 5 (RawData|Cloud), HasFlag(4) is true but
  /// HasFlag(6) is false, since 5 &amp; 6 is 4.
  /// </summary>
  public bool HasFlag(int flag)
  {
    return (_flags & flag) == flag;
  }

  public void SetFlag(int flag)
  {
    // Zero and negative values are ignored.
    if (!HasFlag(flag) && flag > 0) {
      Flags |= flag;
    }
  }

  public void ClearFlag(int flag)
  {
    // Acts only when all bits are set: Flags 1 with ClearFlag(3) stays 1.
    if (HasFlag(flag) && flag > 0) {
      Flags &= ~flag;
    }
  }

  public void ClearFlags()
  {
    if (_flags > 0) {
      Flags = 0;
    }
  }
}
