/*
 * Registers an attached ImageSource property named Image, defaulting to null, that any
 * DependencyObject can carry so styles and templates can read an image from it.
 */
using System.Windows;  
using System.Windows.Media; 
namespace ChargeMaster
{
    public class EyeCandy : DependencyObject
    {
        public static readonly DependencyProperty ImageProperty;
        public static ImageSource GetImage(DependencyObject obj)  
        {  
            return (ImageSource)obj.GetValue(ImageProperty);  
        }  
  
        public static void SetImage(DependencyObject obj, ImageSource value)  
        {  
            obj.SetValue(ImageProperty, value);  
        } 
		
		/// <summary>
		/// The static constructor runs before GetImage or SetImage first reads ImageProperty, so
		/// the property is always registered by then.
		/// </summary>
		static EyeCandy()  
        {  
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(null);  
            ImageProperty = DependencyProperty.RegisterAttached("Image", typeof(ImageSource), typeof(EyeCandy), metadata);
        } 
    }   
}
