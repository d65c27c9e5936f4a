/*
 * Wraps data-layer edits in reversible commands and keeps undo and redo stacks. Each public edit
 * method first reads the value it is about to change. It then builds a command with a forward
 * delegate and a reverse delegate and hands it to Apply, which runs it at once. Outside a group,
 * each command goes onto the undo stack by itself. Between BeginGroup and EndGroup, commands are
 * appended to one composite that is already on the stack, so a single Undo reverses all of them.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using AnimateItMobile.Core.DataLayer;
using AnimateItMobile.Core.Util;

namespace AnimateItMobile.Core.CommandInterface
{
    /// <summary>
    /// Represents the command and undo interface to the DataLayer.
    /// </summary>
    public class CommandLayer
    {
        /// <summary>
        /// The most recent command is on top; Undo pops it from here and pushes it onto
        /// _redoBuffer.
        /// </summary>
        private Stack<CommandBase> _undoBuffer = new Stack<CommandBase>();
        private Stack<CommandBase> _redoBuffer = new Stack<CommandBase>();
        private DataAccessLayer _dataLayer;

        /// <summary>
        /// Receives commands while isInGroup is true. BeginGroup already pushed it onto
        /// _undoBuffer, so appending to it needs no second push.
        /// </summary>
        private CompositeCommand currentGroup;
        private bool isInGroup;

        public CommandLayer(DataAccessLayer dataLayer)
        {
            _dataLayer = dataLayer;
        }

        /// <summary>
        /// Begins a group, turning off preemptive commits etc.
        /// </summary>
        public void BeginGroup()
        {
            isInGroup = true;
            currentGroup = new CompositeCommand();
            // Pushing the still-empty group now puts it in undo order ahead of its commands. If no
            // command runs before EndGroup, the empty group stays on the stack and one Undo call
            // consumes it.
            _redoBuffer.Clear();
            _undoBuffer.Push(currentGroup);
        }

        /// <summary>
        /// Ends the current group and returns to normal mode.
        /// </summary>
        public void EndGroup()
        {
            isInGroup = false;
            currentGroup = null;
        }

        /// <summary>
        /// Undoes the most recent command.
        /// </summary>
        public void Undo()
        {
            // An open group is closed first: it moves to the redo stack, so later commands must
            // not be added to it.
            EndGroup();
            // With an empty undo stack, Undo does nothing.
            if (_undoBuffer.Any())
            {
                var cmd = _undoBuffer.Pop();
                cmd.Undo();
                _redoBuffer.Push(cmd);
            }
        }

        public void SetProjectName(Guid projectId, string projectName)
        {
            // The old name is read before Apply, so the reverse delegate restores the value from
            // before this call.
            var oldName = _dataLayer.GetProjectDetails(projectId).Name;
            Apply (new Command(
                () => _dataLayer.SetProjectName(projectId, projectName),
                () => _dataLayer.SetProjectName(projectId, oldName)));
        }

        public void SetProjectBaseFrameRate(Guid projectId, float baseFrameRate)
        {
            var oldFrameRate = _dataLayer.GetProjectBaseFrameRate(projectId);
            Apply (new Command(
                () => _dataLayer.SetProjectBaseFrameRate(projectId, baseFrameRate),
                () => _dataLayer.SetProjectBaseFrameRate(projectId, oldFrameRate)));
        }

        public void SetProjectAspectRatio(Guid projectId, SizeInt aspectRatio)
        {
            var oldAspectRatio = _dataLayer.GetProjectAspectRatio(projectId);
            Apply(new Command(
                () => _dataLayer.SetProjectAspectRatio(projectId, aspectRatio),
                () => _dataLayer.SetProjectAspectRatio(projectId, oldAspectRatio)));
        }

        public int CaptureFrame(Guid projectId, int clipId, byte[] imageJpeg, byte[] previewJpeg, byte[] thumbJpeg, DisplayTransform displayTransform, int backgroundImage, ChromaKeyConfig chromaConfig)
        {
            // The frame is stored before the command is built. The command only appends it to the
            // clip, and the reverse delegate calls DeleteFrame on the new id.
            var frameId = _dataLayer.CaptureFrame(projectId, imageJpeg, previewJpeg, thumbJpeg, displayTransform, backgroundImage, chromaConfig);
            Apply(new Command(
                () => _dataLayer.AppendFrameToClip(projectId, frameId, clipId),
                () => _dataLayer.DeleteFrame(projectId, frameId)));
            return frameId;
        }

        public void DeleteFrame(Guid projectId, int frameId)
        {
            // The clip is read before deletion so the reverse delegate can give SetFrameClip this
            // clip id for the same frame.
            var clipId = _dataLayer.GetFrameClip(projectId, frameId);
            Apply(new Command(
                () => _dataLayer.DeleteFrame(projectId, frameId),
                () => _dataLayer.SetFrameClip(projectId, frameId, clipId)));
        }

        public int CopyFrame(Guid projectId, int frameId)
        {
            // Stays -1 until the forward delegate assigns the copy's id through the closure. Apply
            // runs that delegate synchronously in both modes, so the return value is the new id,
            // and the reverse delegate deletes that same id.
            int duplicateFrameId = -1;
            Apply(new Command(
                () => duplicateFrameId = _dataLayer.CopyFrame(projectId, frameId),
                () => _dataLayer.DeleteFrame(projectId, duplicateFrameId)));
            return duplicateFrameId;
        }

        public void MoveFrame(Guid projectId, int frameId, int newIndex)
        {
            // The index is read before the move, so undo moves the frame back to where it was.
            var oldIndex = _dataLayer.GetFrameIndex(projectId, frameId);
            Apply(new Command(
                () => _dataLayer.MoveFrame(projectId, frameId, newIndex),
                () => _dataLayer.MoveFrame(projectId, frameId, oldIndex)));
        }

        /// <summary>
        /// Applies a command to the data layer. Unless it's in group mode, this will commit the command atomically to the buffer.
        /// </summary>
        private void Apply(CommandBase command)
        {
            if (!isInGroup)
            {
                // A new edit outside a group discards the redo history.
                _redoBuffer.Clear();
                command.Apply();
                _undoBuffer.Push(command);
            }
            else
            {
                // In a group the redo stack is not cleared here, because BeginGroup already
                // cleared it.
                command.Apply();
                currentGroup.Append(command);
            }
        }
    }
}
