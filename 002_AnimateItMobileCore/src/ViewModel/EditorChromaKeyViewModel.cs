/*
 * Chroma-key view model used by the clip editor; both change hooks are empty, so it behaves like
 * the base class.
 */
using System;
using AnimateItMobile.Core.DataLayer;

namespace AnimateItMobile.Core.ViewModel {
  public class EditorChromaKeyViewModel : ChromaKeyViewModelBase {

    public EditorChromaKeyViewModel (DataAccessLayer dataLayer, Guid projectId) : base (dataLayer, projectId) {
    }

    protected override void OnBackgroundImageChanged ()
    {
    }

    protected override void OnChromaConfigChanged ()
    {
    }
  }
}
