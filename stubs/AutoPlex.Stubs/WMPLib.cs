// Replacement for the WMPLib COM player (not buildable here): hands on to WPF's MediaPlayer.
using System.IO;
using System.Windows.Media;

namespace WMPLib
{
    public class WindowsMediaPlayer
    {
        private readonly MediaPlayer player = new MediaPlayer();

        public WindowsMediaPlayer()
        {
            controls = new Controls(this);
        }

        /// <summary>
        /// Setting URL here only stores it. WMPLib starts playing the new URL by default, but this
        /// class waits for controls.play().
        /// </summary>
        public string URL { get; set; } = "";

        public Controls controls { get; }

        public class Controls
        {
            private readonly WindowsMediaPlayer owner;

            internal Controls(WindowsMediaPlayer owner) => this.owner = owner;

            public void play()
            {
                owner.player.Open(new Uri(Path.GetFullPath(owner.URL)));
                owner.player.Play();
            }
        }
    }
}
