using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LANROTOR.Dialogs.PropertySheets
{
  /// <summary>
  /// Row analysis of the 1-bit music images MusicSlicer cuts into slices.
  /// </summary>
  public static class MusicSlicerImaging {
    /// <summary>Sorts each row: Empty has no ink, Solid is ink across at least half the width
    ///   (a staff line), Speckled has some ink.</summary>
    public static RowType[] AnalyzeRows(this BitmapSource bitmap) {
      int stride;
      byte[] pixels = bitmap.GetPixels(out stride);
      var types = new RowType[bitmap.PixelHeight];
      for (int y = 0; y < types.Length; y++) {
        int ink = 0;
        for (int x = 0; x < bitmap.PixelWidth; x++)
          if (!pixels.IsPixelTransparent(stride, x, y)) ink++;
        types[y] = ink == 0 ? RowType.Empty
          : ink * 2 >= bitmap.PixelWidth ? RowType.Solid
          : RowType.Speckled;
      }
      return types;
    }

    /// <summary>An overlay of the bitmap's size that tints each row by its AnalyzeRows type:
    ///   Solid red, Speckled blue, Empty clear.</summary>
    public static BitmapSource CreateBitmapAnalysis(this BitmapSource bitmap) {
      var types = bitmap.AnalyzeRows();
      int width = bitmap.PixelWidth, stride = width * 4;
      byte[] output = new byte[types.Length * stride];
      for (int y = 0; y < types.Length; y++) {
        if (types[y] == RowType.Empty) continue;
        bool solid = types[y] == RowType.Solid;
        for (int x = 0; x < width; x++) {
          int i = y * stride + x * 4; // Bgra32
          output[i] = solid ? (byte)0 : (byte)255;
          output[i + 2] = solid ? (byte)255 : (byte)0;
          output[i + 3] = 96;
        }
      }
      return BitmapSource.Create(width, types.Length, bitmap.DpiX, bitmap.DpiY, PixelFormats.Bgra32, null, output, stride);
    }

  }
}
