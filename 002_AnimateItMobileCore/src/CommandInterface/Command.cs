using System;

namespace AnimateItMobile.Core.CommandInterface
{
    /// <summary>
    /// A command made of an apply action and the action that undoes it.
    /// </summary>
    public class Command : CommandBase
    {
        private readonly Action _apply;
        private readonly Action _undo;

        public Command(Action apply, Action undo)
        {
            _apply = apply;
            _undo = undo;
        }

        public override void Apply()
        {
            _apply();
        }

        public override void Undo()
        {
            _undo();
        }
    }
}
