/*
 * Chroma-key view model for the capture screen; both change hooks are empty, so it behaves like
 * the base class.
 */
using System;
using AnimateItMobile.Core.DataLayer;

namespace AnimateItMobile.Core.ViewModel {
  public class CaptureChromaKeyViewModel : ChromaKeyViewModelBase {
    public CaptureChromaKeyViewModel (DataAccessLayer dataLayer, Guid projectId) : base (dataLayer, projectId) {
    }

    protected override void OnBackgroundImageChanged ()
    {
    }

    protected override void OnChromaConfigChanged ()
    {
    }
  }
}
