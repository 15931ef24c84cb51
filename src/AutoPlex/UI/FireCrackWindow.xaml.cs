/*
 * Plays a screen-sized fireworks display of image sequences, driven by two dispatcher timers. Once
 * a second the spawn timer adds one to three images at random positions and counts down the
 * remaining spawn rounds. Every 70 ms the animation timer steps each visible image through the PNG
 * frames loaded from disk until it runs past the last frame and hides. When no image is left
 * visible, the animation timer clears the grid, stops itself and hides the window. One shared
 * instance exists, and Start resets the countdown, the grid and both timers on each call.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using F4U.Common;

namespace AutoPlex.UI
{
    public partial class FireCrackWindow : Window
    {
        /// <summary>
        /// Built eagerly by the static initializer; with the constructor private, this is the only
        /// instance.
        /// </summary>
        public static FireCrackWindow Instance { get; } = new FireCrackWindow();

        /// <summary>
        /// Frame paths shared with the nested image class. Frames play in whatever order
        /// Directory.GetFiles returns.
        /// </summary>
        private static string[] imageFiles;
        /// <summary>
        /// Spawn ticks left before spawning stops; Start sets it.
        /// </summary>
        private int remainingFires;

        private DispatcherTimer spawnTimer = new DispatcherTimer();
        private DispatcherTimer animationTimer = new DispatcherTimer();
        private Random random = new Random();

        private WavePlayer soundPlayer = new WavePlayer() { FilePath = "Etc\\fireCrackWindow.wav" };

        private FireCrackWindow()
        {
            InitializeComponent();
            InitializeFireworks();
        }

        /// <summary>
        /// Adds a frame counter to Image. No Source is set when an image is created, so a new image
        /// shows nothing until its first Advance loads frame 1; frame 0 only supplies the size
        /// measured at startup.
        /// </summary>
        private class FireCrackImage : Image
        {
            private int frameIndex;

            public int GetFrameIndex()
            {
                return frameIndex;
            }

            public void SetFrame(int index)
            {
                // An out-of-range index, such as 10 when there are 10 files, resets the counter to
                // 0 and leaves Source unchanged; Advance treats that 0 as the end of the sequence.
                if (FireCrackWindow.imageFiles != null && index >= 0 && index < FireCrackWindow.imageFiles.Length)
                {
                    frameIndex = index;
                    base.Source = new BitmapImage(new Uri(Path.GetFullPath(FireCrackWindow.imageFiles[index])));
                    return;
                }
                frameIndex = 0;
            }

            /// <summary>
            /// With 10 frames an image steps through frames 1 to 9 on nine ticks. On the tenth tick
            /// SetFrame(10) fails, the counter drops to 0 and the image is hidden.
            /// </summary>
            public void Advance()
            {
                if (!base.IsVisible)
                {
                    return;
                }
                SetFrame(GetFrameIndex() + 1);
                if (GetFrameIndex() != 0)
                {
                    return;
                }
                base.Visibility = Visibility.Hidden;
            }

            public bool IsLit;
        }

        private void InitializeFireworks()
        {
            Left = 0.0;
            Top = 0.0;
            // The window covers the primary screen's bounds, or 1920×1080 when no primary screen
            // is reported.
            Width = ((System.Windows.Forms.Screen.PrimaryScreen != null) ? System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width : 1920);
            Height = ((System.Windows.Forms.Screen.PrimaryScreen != null) ? System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height : 1080);
            double imageWidth = 100.0;
            double imageHeight = 100.0;
            // Directory.GetFiles throws DirectoryNotFoundException when the folder is absent, and
            // that exception escapes the constructor and therefore the static Instance
            // initializer.
            imageFiles = Directory.GetFiles("Data\\FireCrackerImage", "*.png");
            if (imageFiles != null && imageFiles.Length != 0)
            {
                // Every spawned image takes the first frame's size; without files, the 100×100
                // defaults stay.
                BitmapImage source = new BitmapImage(new Uri(Path.GetFullPath(imageFiles[0])));
                imageWidth = source.Width;
                imageHeight = source.Height;
            }
            spawnTimer.IsEnabled = true;
            spawnTimer.Interval = new TimeSpan(0, 0, 1);
            spawnTimer.Tick += delegate (object sender, EventArgs e)
            {
                if (imageFiles != null && imageFiles.Length != 0)
                {
                    // Math.Max keeps each bound at 1 or more so random.Next gets a positive limit.
                    // For example, a 1920-wide window with 200-wide frames puts x anywhere in
                    // 0..1719.
                    double maxLeft = Math.Max(1.0, Width - imageWidth);
                    double maxTop = Math.Max(1.0, Height - imageHeight);
                    // Next(3) returns 0 to 2, so each tick adds 1 to 3 images.
                    int count = random.Next(3) + 1;
                    for (int i = 0; i < count; i++)
                    {
                        long x = random.Next((int)maxLeft);
                        long y = random.Next((int)maxTop);
                        ContentGrid.Children.Add(new FireCrackImage
                        {
                            Width = imageWidth,
                            Height = imageHeight,
                            Margin = new Thickness
                            {
                                Left = (double)x,
                                Top = (double)y
                            },
                            HorizontalAlignment = HorizontalAlignment.Left,
                            VerticalAlignment = VerticalAlignment.Top,
                            Visibility = Visibility.Visible
                        });
                        // Play is called once per image, so up to three times in one tick.
                        soundPlayer.Play();
                    }
                }
                // The countdown drops even when no frames exist. At zero, spawning stops and the
                // animation timer finishes the images already on screen. Before that, the
                // animation timer is switched on if it is not already running.
                remainingFires--;
                if (remainingFires <= 0)
                {
                    spawnTimer.IsEnabled = false;
                    animationTimer.IsEnabled = true;
                    return;
                }
                if (animationTimer.IsEnabled)
                {
                    return;
                }
                animationTimer.IsEnabled = true;
            };
            animationTimer.IsEnabled = false;
            // 700000 ticks of 100 ns each is 70 ms.
            animationTimer.Interval = new TimeSpan(700000L);
            animationTimer.Tick += delegate (object sender, EventArgs e)
            {
                bool allHidden = true;
                // The cast assumes the grid holds only FireCrackImage children. Hidden children
                // are skipped rather than removed.
                foreach (UIElement uielement in ContentGrid.Children)
                {
                    if (uielement.IsVisible)
                    {
                        if (allHidden)
                        {
                            allHidden = false;
                        }
                        ((FireCrackImage)uielement).Advance();
                    }
                }
                if (!allHidden)
                {
                    return;
                }
                // Reached only when no child is visible. Clearing here drops the finished images
                // before the window hides.
                ContentGrid.Children.Clear();
                animationTimer.IsEnabled = false;
                Hide();
            };
        }

        /// <summary>
        /// With the default of 25, spawning runs for about 25 one-second ticks. Any images left
        /// from an earlier run are cleared before spawning restarts.
        /// </summary>
        public void Start(System.Windows.Window owner, int fireCount = 25)
        {
            if (!IsVisible)
            {
                Show();
            }
            Owner = owner;
            remainingFires = fireCount;
            ContentGrid.Children.Clear();
            spawnTimer.IsEnabled = true;
            animationTimer.IsEnabled = false;
        }

        /// <summary>
        /// Children are kept here; the next Start clears them.
        /// </summary>
        public void Stop()
        {
            Hide();
            spawnTimer.IsEnabled = false;
            animationTimer.IsEnabled = false;
        }
    }
}
