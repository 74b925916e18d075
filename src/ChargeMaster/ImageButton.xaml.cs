/*
 * Turns a Button into a one-row display of an image, a title and a value text, laid out left to
 * right in a horizontal StackPanel that becomes the button's content. The public properties pass
 * values straight through to those three child elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ChargeMaster
{
    public class ImageButton : Button
    {
        private Image _image;
        private TextBlock _textBlock;
        private TextBlock _title;
        /// <summary>
        /// Created with the instance and set as the button's Content in the constructor.
        /// </summary>
        StackPanel panel = new StackPanel();
        public ImageButton()
        {
            
                panel.Orientation = Orientation.Horizontal;
                panel.Margin = new Thickness(0, 0, 0, 0);

                _image = new Image();
                _image.Margin = new Thickness(5,0,0,0);
                _image.HorizontalAlignment = HorizontalAlignment.Left;
                _image.VerticalAlignment = VerticalAlignment.Center;

                panel.Children.Add(_image);

                _title = new TextBlock();
                _title.HorizontalAlignment = HorizontalAlignment.Left;
                _title.VerticalAlignment = VerticalAlignment.Center;
                _title.Margin = new Thickness(5,0,0,0);
                _title.Foreground = Brushes.Gray;
                _title.FontSize = 16;
                _title.FontWeight = FontWeights.Bold;
                // A fixed width keeps the value text in the same place whatever the title's
                // length.
                _title.Width = 115;
                panel.Children.Add(_title);

                _textBlock = new TextBlock();
                _textBlock.HorizontalAlignment = HorizontalAlignment.Right;
                _textBlock.VerticalAlignment = VerticalAlignment.Center;
               
                _textBlock.FontSize = 16;
                _textBlock.FontWeight = FontWeights.Bold;
                _textBlock.Margin = new Thickness(20, 0, 0, 0);
                panel.Children.Add(_textBlock);

                this.Content = panel;
        }

 

        /// <summary>
        /// The panel does not follow later size changes on its own, so this must be called again
        /// after Width or Height is set; while either is unset (NaN), the panel gets NaN and sizes
        /// to its content.
        /// </summary>
        public void resize()
        { 
            panel.Width = this.Width;
            panel.Height = this.Height;
        }


        public String Text
        {
            get
            {
                if (_textBlock != null) return _textBlock.Text;
                return string.Empty;
            }
            set
            {
                if (_textBlock != null) _textBlock.Text = value;
            }
        }

        public String title
        {
            get
            {
                if (_title != null) return _title.Text;
                return string.Empty;
            }
            set
            {
                if (_title != null) _title.Text = value;
            }
        }

        public ImageSource Image
        {
            get
            {
                if (_image != null) return _image.Source;
                return null;
            }
            set
            {
                if (_image != null) _image.Source = value;
            }
        }

        /// <summary>
        /// Returns NaN until a width is set, which WPF treats as automatic sizing from the image
        /// source.
        /// </summary>
        public double ImageWidth
        {
            get
            {
                if (_image != null) return _image.Width;
                return Double.NaN;
            }
            set
            {
                if (_image != null) _image.Width = value;
            }
        }

        public double ImageHeight
        {
            get
            {
                if (_image != null) return _image.Height;
                return Double.NaN;
            }
            set
            {
                if (_image != null) _image.Height = value;
            }
        }

    }
}
