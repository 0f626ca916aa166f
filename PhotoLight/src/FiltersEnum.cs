namespace PhotoLight
{
    /// <summary>The filters that PhotoEditPage queues for the full photo.</summary>
    public enum FiltersEnum
    {
        Grayscale,
        Sharpen,
        NoiseRemove,
        Emboss,
        Sepia,
        Invert,
        Blur,
        Pligra,
        F1989
    }
}
