/*
 * Bindable image entry for the UI. Each property setter goes through SetProperty, which stores the
 * value and raises PropertyChanged only when it differs from the current one. Beyond the fields of
 * the saved entry, it carries a border colour and a footer bitmap.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Media.Imaging;

namespace BeltaBex.Models.LorveRelImage
{
    public class RentaRaImageModel : ObservableObject
    {
        public string _id = string.Empty;
        string _currentView = string.Empty;
        string _borderColor = string.Empty;
        string _imageFilepath = string.Empty;
        bool _isRentaRaImage = false;
        string _footerImageName = string.Empty;
        /// <summary>
        /// Starts null despite its non-nullable type, so FooterImage is null until a bitmap is
        /// assigned.
        /// </summary>
        Bitmap _footerImage = null!;

        public string Id { get => _id; set => SetProperty(ref _id, value); }
        public string CurrentView { get => _currentView; set => SetProperty(ref _currentView, value); }
        public string BorderColor { get => _borderColor; set => SetProperty(ref _borderColor, value); }
        public string ImageFilepath { get => _imageFilepath; set => SetProperty(ref _imageFilepath, value); }
        public bool IsRentaRaImage { get => _isRentaRaImage; set => SetProperty(ref _isRentaRaImage, value); }
        public string FooterImageName { get => _footerImageName; set => SetProperty(ref _footerImageName, value); }
        public Bitmap FooterImage { get => _footerImage; set => SetProperty(ref _footerImage, value); }
    }
}
