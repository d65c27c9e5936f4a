namespace AnimateItMobile.Core.CommandInterface
{
    /// <summary>
    /// A change to the data layer that can be applied and undone.
    /// </summary>
    public abstract class CommandBase
    {
        public abstract void Apply();
        public abstract void Undo();
    }
}
