using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;

namespace UOLauncher.App.Controls;

/// <summary>
/// Attached property Source (a picture's URL) for Image: the picture is downloaded, set and the Image
/// shown; with no URL or a failed download the Image stays hidden.
/// </summary>
public static class RemoteImage
{
    private static readonly HttpClient _httpClient = new();

    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<Image, string?>("Source", typeof(RemoteImage));

    static RemoteImage()
    {
        SourceProperty.Changed.AddClassHandler<Image>(OnSourceChanged);
    }

    public static string? GetSource(Image image) => image.GetValue(SourceProperty);

    public static void SetSource(Image image, string? value) => image.SetValue(SourceProperty, value);

    private static void OnSourceChanged(Image image, AvaloniaPropertyChangedEventArgs e) => _ = LoadAsync(image);

    private static async Task LoadAsync(Image image)
    {
        var url = GetSource(image);
        image.IsVisible = false;
        image.Source = null;
        if (string.IsNullOrEmpty(url))
            return;

        try
        {
            var bytes = await _httpClient.GetByteArrayAsync(url);
            // The source may have changed while this picture was downloading.
            if (GetSource(image) != url)
                return;
            image.Source = new Bitmap(new MemoryStream(bytes));
            image.IsVisible = true;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[NEWS] Erro ao carregar imagem {url}: {ex.Message}");
        }
    }
}
