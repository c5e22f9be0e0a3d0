using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace EvvaTix.SaaS.Backup.Agent.UI.Helper;

public static class IconHelper
{
    /// <summary>
    /// Draws the geometry, scaled to fit, onto a size x size bitmap and makes a window icon of it.
    /// </summary>
    public static WindowIcon CreateIconFromGeometry(StreamGeometry geometry, IBrush brush, int size)
    {
        var bitmap = new RenderTargetBitmap(new PixelSize(size, size));
        var bounds = geometry.Bounds;
        var scale = size / Math.Max(bounds.Width, bounds.Height);

        using (var context = bitmap.CreateDrawingContext())
        using (context.PushTransform(Matrix.CreateTranslation(-bounds.X, -bounds.Y) * Matrix.CreateScale(scale, scale)))
        {
            context.DrawGeometry(brush, null, geometry);
        }

        return new WindowIcon(bitmap);
    }
}
