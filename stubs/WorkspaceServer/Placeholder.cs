// Stand-in for the workspace server: blank art for missing images (the product's art can't be had here).
namespace WorkspaceServer;

public static class Placeholder
{
    /// <summary>A 1x1 transparent PNG.</summary>
    public static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

    /// <summary>A plain square used where the workspace logo goes.</summary>
    public const string Logo = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"64\" height=\"64\" viewBox=\"0 0 64 64\"><rect width=\"64\" height=\"64\" rx=\"12\" fill=\"#0006d2\"/></svg>";

    /// <summary>A grey circle for a user without a photo.</summary>
    public const string NoPhoto = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"64\" height=\"64\" viewBox=\"0 0 64 64\"><circle cx=\"32\" cy=\"32\" r=\"32\" fill=\"#c8c8d0\"/></svg>";
}
