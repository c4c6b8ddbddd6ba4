/*
 * Wraps a PreviewControl as a View. Setting Model also sets the control's DataContext, so the
 * control's buttons and this view reach the same PreviewModel. Model property changes then redraw
 * the control's image: a CurSample change builds a Bgr24 bitmap from the model's IMGData, and a
 * ClearPreviewImage change empties it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SmartMovie
{
    /// <summary>
    /// View of the preview: a PreviewControl bound to the PreviewModel, showing the player's
    /// current sample.
    /// </summary>
    public class PreviewView : View
    {
        private PreviewControl _control = new PreviewControl();

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // Without this, the control's click handlers would find no PreviewModel.
                _control.DataContext = value;
            }
            get
            {
                return base.Model;
            }
        }

        /// <summary>
        /// Shows each new sample, 3 bytes a pixel.
        /// </summary>
        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);

            PreviewModel model = Model as PreviewModel;
            if (e.PropertyName == "CurSample" && model.IMGData != null)
            {
                // Stride is width times 3 bytes, so a 640-pixel row is 1920 bytes; IMGData must
                // hold IMGHeight such rows.
                _control.sampleImage.Source = BitmapSource.Create(model.IMGWidth, model.IMGHeight, 96.0, 96.0,
                    PixelFormats.Bgr24, null, model.IMGData, model.IMGWidth * 3);
            }
            else if (e.PropertyName == "ClearPreviewImage")
            {
                _control.sampleImage.Source = null;
            }
        }

        public override string ViewName
        {
            get
            {
                return "PreviewView";
            }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return _control;
            }
        }
    }
}
