using System.Collections.Generic;

namespace AnimateItMobile.Core.CommandInterface
{
    /// <summary>
    /// Several commands as one: applied in the order they were appended, undone in reverse.
    /// </summary>
    public class CompositeCommand : CommandBase
    {
        private readonly List<CommandBase> _commands = new List<CommandBase>();

        public void Append(CommandBase command)
        {
            _commands.Add(command);
        }

        public override void Apply()
        {
            foreach (var command in _commands)
                command.Apply();
        }

        public override void Undo()
        {
            for (int i = _commands.Count - 1; i >= 0; i--)
                _commands[i].Undo();
        }
    }
}
