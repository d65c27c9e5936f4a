using System.Reactive.Linq;
using AnimateItMobile.Core.CommandInterface;
using AnimateItMobile.Core.DefaultSounds;
using AnimateItMobile.Core.ViewModel;
using AnimateItMobile.Core.ViewModel.ClipsScreen;
using Xunit;

namespace AnimateItMobileCore.Tests;

public class AudioTests
{
    static int Import(Env env, Guid project, string name) =>
        env.Data.AddAudioFile(project, new MemoryStream(new byte[] { 5, 6, 7 }), name, "imported_", "mp3");

    static string PickerName(Env env, Guid project, int clip, string name) =>
        new AudioClipViewModel(env.Data, project, name, clip, () => { }, () => { }, Observable.Never<bool>()).Name;

    [Fact]
    public void ImportedAudioIsUsedRenamedAndDeleted()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        env.AddFrames(project, clip, 3);
        var drums = Import(env, project, "Drums");
        var path = env.Data.GetAudioPath(project, drums);
        Assert.Equal(new byte[] { 5, 6, 7 }, File.ReadAllBytes(path));
        Assert.EndsWith(".mp3", path);
        Assert.Equal(new[] { drums }, env.Data.GetImportedAudioIds(project));
        Assert.Equal("Drums", PickerName(env, project, drums, "Drums"));

        var editor = new ClipEditViewModel(env.Data, new CommandLayer(env.Data), project, clip);
        var clips = new ClipsViewModel(env.Data, project, clip);
        editor.SetAudioForSelection(drums);
        Assert.Equal("Drums (1 usage)", PickerName(env, project, drums, "Drums"));
        clips.SetAudio(drums);
        Assert.Equal("Drums (2 usages)", PickerName(env, project, drums, "Drums"));

        env.Data.UpdateAudioDisplayName(project, drums, "Beat");
        Assert.Equal("Background audio: Beat", clips.ProjectAudioText);

        var audioChanged = 0;
        editor.Frames[0].PropertyChanged += (s, e) => audioChanged += e.PropertyName == "HasAudioCue" ? 1 : 0;
        env.Data.DeleteAudioFile(project, drums);

        Assert.Equal(1, audioChanged);
        Assert.False(editor.Frames[0].HasAudioCue);
        Assert.False(clips.HasProjectAudio);
        Assert.False(File.Exists(path));
        Assert.Empty(env.Data.GetImportedAudioIds(project));
        Assert.Throws<InvalidOperationException>(() => env.Data.DeleteAudioFile(project, drums));
    }

    [Fact]
    public void FrameCueGoesOnFirstSelectedFrameAndClearsFromAll()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        env.AddFrames(project, clip, 4);
        var editor = new ClipEditViewModel(env.Data, new CommandLayer(env.Data), project, clip);
        var recordAt = new List<int>();
        editor.RequestRecordAudio.Subscribe(recordAt.Add);
        var selection = editor.Frames[0].Selection;
        selection.SetSelectionTo(2);
        selection.ExpandRangeToInclude(1);

        editor.SetAudioForSelection(-8);
        editor.RecordAudio.Execute(null);

        Assert.Equal(new[] { false, true, false, false }, editor.Frames.Select(f => f.HasAudioCue));
        Assert.Equal(new[] { 1 }, recordAt);
        var cue = env.Data.GetFrameAudioCue(project, editor.Frames[1].FrameId);
        Assert.Equal(-8, cue.clipId);
        Assert.Null(cue.trimDuration);

        selection.SetSelectionTo(0);
        selection.ExpandRangeToInclude(3);
        editor.ClearAudioForSelection();
        Assert.DoesNotContain(editor.Frames, f => f.HasAudioCue);
        Assert.Equal(0, env.Data.AudioFileUsageCount(project, -8));
    }

    [Fact]
    public void ProjectCueNamesBuiltInSound()
    {
        using var env = new Env();
        var (project, clip) = env.NewProject();
        var clips = new ClipsViewModel(env.Data, project, clip);
        var raised = new List<string>();
        clips.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

        clips.SetAudio(-8);
        Assert.True(clips.HasProjectAudio);
        Assert.Equal("Background audio: [Music] Horror", clips.ProjectAudioText);
        clips.SetAudio(-1000);
        Assert.Equal(1, env.Data.AudioFileUsageCount(project, -1000));
        Assert.Equal(0, env.Data.AudioFileUsageCount(project, -8));

        clips.ClearAudio();
        Assert.False(clips.HasProjectAudio);
        Assert.Equal("", clips.ProjectAudioText);
        Assert.Contains("ProjectAudioText", raised);
    }

    [Fact]
    public void BuiltInSoundsAndBackgroundsAreEmbedded()
    {
        Assert.Equal(39, DefaultSoundFiles.Sounds.Count);
        foreach (var sound in DefaultSoundFiles.Sounds.Values)
        {
            using var stream = sound.OpenStream();
            var head = new byte[4];
            stream.ReadExactly(head);
            Assert.Equal(sound.IsWav, head.SequenceEqual("RIFF"u8.ToArray()));
            Assert.True(sound.IsWav || head[0] == 0xFF || head.Take(3).SequenceEqual("ID3"u8.ToArray()), sound.ResourceName);
        }
        foreach (var id in AnimateItMobile.Core.DefaultImages.DefaultBackgroundImages.EnumerateImageIds())
        {
            using var stream = AnimateItMobile.Core.DefaultImages.DefaultBackgroundImages.GetImageStream(id);
            Assert.Equal(0xFF, stream.ReadByte());
            Assert.Equal(0xD8, stream.ReadByte());
        }
        Assert.Throws<ArgumentException>(() => new DefaultSoundInfo(0, "x.wav", "x"));
    }
}
