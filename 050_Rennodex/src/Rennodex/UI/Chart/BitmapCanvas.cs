using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

#if !WP
using System.ComponentModel;
using System.Linq;
using Rennodex.UI.Chart.Helpers;
using System.Windows.Media.Imaging;

namespace Rennodex.UI.Chart
{
    /// <summary>
    /// Bitmap canvas inherited from canvas which uses Bitmap to draw elements. We may have a performance issue,
    /// since we render an image, each time when Arrange / Render are invoke.     
    /// </summary>
    [DesignTimeVisible(false)]
    public class BitmapCanvas : Canvas
    {
        public static bool IsForceDrawImage;
        protected WriteableBitmap Bitmap { get; private set; }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = base.ArrangeOverride(finalSize);

            int width = System.Math.Max(1, (int)System.Math.Floor(size.Width));
            int height = System.Math.Max(1, (int)System.Math.Floor(size.Height));

            if (Bitmap == null)
            {      
                Bitmap = BitmapFactory.New(width, height);
            }
            else if ((Bitmap.PixelWidth != width) || (Bitmap.PixelHeight != height))
            {               
                Bitmap = Bitmap.Resize(width, height, WriteableBitmapExtensions.Interpolation.NearestNeighbor);
            }
               
            return size;
        }

        protected override void OnRender(DrawingContext context)
        {
            Rect rc = new Rect(RenderSize);

            if ((rc.Width > 0) && (rc.Height > 0))
            {
                if (IsForceDrawImage)
                {
                    DrawingVisual visual = new DrawingVisual();
                    using (DrawingContext ctx = visual.RenderOpen())
                    {
                        ctx.DrawImage(Bitmap, rc);
                    }
                    context.DrawImage(visual.RenderAsBitmap(), rc);
                }
                else
                {
                    context.DrawImage(Bitmap, rc);
                }
            }

            base.OnRender(context);
        }

        public TextBlock Header
        {
            get
            {
                TextBlock textBlock = Children.OfType<TextBlock>().FirstOrDefault(child => child.Tag == "Header");
                if (textBlock == null)
                {
                    textBlock = new TextBlock { Tag = "Header", Margin = new Thickness(4, 0, 0, 0), IsEnabled = false };
                    SetZIndex(textBlock, int.MinValue);
                    Children.Add(textBlock);
                }
                return textBlock;
            }
        }
    }
}
#endif
