/*
 * Steps through the frames of an animated image on a System.Timers timer, calling a handler after
 * each frame change so the owner can redraw. The constructor reads the frame delays, the optional
 * loop count and the frame count. start begins ticking. Each tick selects the current frame under
 * a lock on the image, advances the counter, calls the handler and sets the next interval from the
 * delay of the frame just shown. The handler returning false, or a call to stop, halts the timer,
 * and syncWith can direct ticks to a control's thread.
 */
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Drawing;
using System.Threading;
using T = System.Timers;
using System.Windows.Forms;

namespace AlnoLio
{
  public class BWImageAnimator
  {
    T.Timer _timer;
    FrameDimension _fDim;
    int _frames;
    int _currentFrame;
    bool _running;
    int _loops;
    int _currentLoop;
    object _tag;
    PropertyItem _propLoop;
    PropertyItem _propDelay;
    UpdateFrameDelegate _handler;

    public static bool canAnimate(Image img)
    {
      return ImageAnimator.CanAnimate(img);
    }
    public static BWImageAnimator animate(Image img, object tag, UpdateFrameDelegate h)
    {
      if (!ImageAnimator.CanAnimate(img)) return null;
      BWImageAnimator ani = new BWImageAnimator(img, tag);
      ani.start(h);
      return ani;
    }


    public bool Animating
    {
      get { return _running; }
    }
    private int _speed = 100;
    public BWImageAnimator(Image img, object tag)
    {
      _img = img;
      _tag = tag;
      _currentFrame = 0;
      // Ticks lock the same image while selecting frames, so these reads do not overlap a frame
      // change.
      lock (img)
      {
        _propDelay = _img.GetPropertyItem(0x5100); //PropertyItemFrameDelay
        if (Array.IndexOf(_img.PropertyIdList, 0x5101) >= 0)
          _propLoop = _img.GetPropertyItem(0x5101); //PropertyItemLoopCount
        _loops = getLoops();
        _currentLoop = 1;

        if (ImageAnimator.CanAnimate(img))
        {
          _fDim = new FrameDimension(img.FrameDimensionsList[0]);
          _frames = img.GetFrameCount(_fDim);
        }
      }
      _timer = new T.Timer();
      _timer.AutoReset = true;
      _timer.Disposed += new EventHandler(_timer_Disposed);
      _timer.Elapsed += new T.ElapsedEventHandler(_timer_Elapsed);
    }

    void _timer_Disposed(object sender, EventArgs e)
    {
      _timer = null;
    }
    Image _img;
    void _timer_Elapsed(object sender, T.ElapsedEventArgs e)
    {
      if (_running)
      {
        lock (_img)
        {
          if (!_running) return;
          _img.SelectActiveFrame(_fDim, _currentFrame);
        }
        if (++_currentFrame >= _frames)
        {
          _currentFrame = 0;
          _currentLoop++;
        }
        if (_handler != null)
        {
          // A false return stops the animation and resets it to frame 0.
          if (!_handler(_img, _currentFrame, _tag))
          {
            stop(true);
          }
        }
        updateTimer();
      }
    }

    public void syncWith(ISynchronizeInvoke s)
    {
      if (_timer != null)
      {
        _timer.SynchronizingObject = s;
      }
    }
    public int getLoops()
    {
      int loops;
      if (_propLoop == null) loops = 1;
      else
      {
        // The loop count is a little-endian 16-bit value: bytes 3 and 1 give 3 + 256 = 259.
        // Without the property the count is 1.
        loops = _propLoop.Value[0];
        loops += _propLoop.Value[1] << 8;
      }
      return loops;
    }
    private void updateTimer()
    {
      // The frame just shown is the one before _currentFrame, which has already been advanced.
      int timeout = getDelay((_currentFrame + _frames - 1) % _frames);
      // A zero delay keeps the previous interval.
      if (timeout > 0)
      {
        if (_timer != null) _timer.Interval = timeout;
      }
    }

    public int getDelay(int frame)
    {
      // Delays are 32-bit values in hundredths of a second, four bytes per frame. Multiplying by
      // 10 gives milliseconds, which are then scaled by 100/_speed. Example: a stored 5 at speed
      // 100 gives 5*10*100/100 = 50 ms.
      return BitConverter.ToInt32(_propDelay.Value, frame * 4) * 10 * 100 / _speed;
    }
    public void start(UpdateFrameDelegate h)
    {
      if (!_running && _timer != null)
      {
        try
        {
          _handler = h;
          // A 1 ms interval makes the first frame change happen almost at once; updateTimer then
          // sets the real delays.
          _timer.Interval = 1.0;
          _running = true;
          _timer.Start();
        }
        catch (Exception) { }
      }
    }
    public void reset()
    {
      _currentFrame = 0;
    }
    public void stop(bool reset)
    {
      _running = false;
      lock (_timer) _timer.Stop();
      // A reset selects frame 0 and tells the handler, so the displayed image returns to its first
      // frame.
      if (reset && _handler != null)
      {
        lock (_img)
        {
          _img.SelectActiveFrame(_fDim, 0);
        }
        _handler(_img, 0, _tag);
      }
    }
  }
}
