namespace Common.SelviTixUiElements.Module.ViewModels.Aud
{
    /// <summary>The key of audiogram symbols shown beside the graphs.</summary>
    public class AudioSymbolsViewModel
    {
    }
}
