// Stand-in for M360.Managed.M360ManagedPresenter, the presenter that draws the test frames
// m360.net.client streams. It draws nothing: it keeps the frame settings and whether it runs.
namespace M360.Managed
{
    using System;

    public sealed class M360ManagedPresenter : IDisposable
    {
        private readonly object _sync = new object();
        private TimeSpan _frameInterval;
        private int _width;
        private int _height;
        private float _hue;
        private bool _isRunning;
        private bool _isDisposed;

        private M360ManagedPresenter()
        {
        }

        public static M360ManagedPresenter Create()
        {
            return new M360ManagedPresenter();
        }

        public void Settings(TimeSpan frameInterval, int width, int height, float hue)
        {
            lock (_sync)
            {
                _frameInterval = frameInterval;
                _width = width;
                _height = height;
                _hue = hue;
            }
        }

        public void Start()
        {
            lock (_sync)
            {
                if (_isDisposed)
                {
                    throw new ObjectDisposedException(nameof(M360ManagedPresenter));
                }
                _isRunning = true;
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _isRunning = false;
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _isRunning = false;
                _isDisposed = true;
            }
        }
    }
}
