/*
 * Draws a button whose background swaps between a normal image and an active image loaded from the
 * application's images folder. Loaded builds both brushes, mouse enter and leave show the active
 * image as a hover effect, and setActive pins either image.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace ChargeMaster
{
    public partial class UC_Button : UserControl
    {
        private string _ImageSrc1 = "";
        private string _ImageSrc2 = "";
        private bool _active = false;

        public UC_Button()
        {

            InitializeComponent();
        }

        public string ImageSrc
        {
            get
            {
                return _ImageSrc1;
            }
            set
            {
                _ImageSrc1 = value;
            }
        }

        public string ImageSrc2
        {
            get
            {
                return _ImageSrc2;
            }
            set
            {
                _ImageSrc2 = value;
            }
        }

        /// <summary>
        /// Setting this only stores the flag and leaves the background alone; setActive changes the
        /// flag and the picture together.
        /// </summary>
        public bool active
        {
            get
            {
                return _active;
            }
            set
            {
                _active = value;
            }
        }

        private ImageBrush n;
        private ImageBrush a;

        /// <summary>
        /// The brushes are built only here, from the file names set at that time, so later changes
        /// to ImageSrc or ImageSrc2 leave the brushes as they were.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            n = new ImageBrush();
            a = new ImageBrush();
            n.Stretch = Stretch.Fill;
            a.Stretch = Stretch.Fill;
            if (_ImageSrc1 != "")
            {
                n.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/images/" + _ImageSrc1));
                grid1.Background = n;
            }
            if (_ImageSrc2 != "")
            {
                a.ImageSource =new System.Windows.Media.Imaging.BitmapImage( new Uri("pack://application:,,,/images/" + _ImageSrc2));
                grid1.Background = a;
            }
            // setActive decides the final picture, since the two checks above leave the active
            // brush showing whenever both images are set.
            setActive(_active);
        }

        private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hover shows the active image only while the button is inactive, so an active button
            // keeps its look.
            if (!_active && _ImageSrc2 != "")
            {
                grid1.Background = a;
            }
        }

        /// <summary>
        /// Restores the normal image when the mouse leaves an inactive button. An active button
        /// keeps its active image.
        /// </summary>
        private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!_active)
            {
                if (_ImageSrc1 != "")
                {
                    grid1.Background = n;
                }
            }
        }

        public void setActive(bool active)
        {
            _active = active;
            if (active)
            {
                if (_ImageSrc2 != "")
                {
                    grid1.Background = a;
                }
            }
            else
            {
                if (_ImageSrc1 != "")
                {
                    grid1.Background = n;
                }
            }
        }
    }
}
