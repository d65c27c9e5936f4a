/*
 * Pairs a background image id with a ChooseImage command that has no handler here, so whoever
 * creates the view model must subscribe to it.
 */
using ReactiveUI;

namespace AnimateItMobile.Core.ViewModel {
  public class BackgroundImageViewModel : ReactiveObject {

    readonly int _imageId;
    public int ImageId {
      get {return _imageId;}
    }

    public ReactiveCommand<object> ChooseImage { get; private set;}

    public BackgroundImageViewModel(int imageId) {
      _imageId = imageId;
      ChooseImage = ReactiveCommand.Create();
    }
  }
}
