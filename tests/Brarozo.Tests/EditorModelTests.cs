using System.Linq;
using Brarozo.Shell.App;
using Brarozo.Shell.Models;
using Brarozo.Shell.ViewModels;
using Xunit;

namespace Brarozo.Tests
{
    public class EditorModelTests
    {
        // A document as the editor holds it: screens with the given numbers of steps, numbered.
        private static DocumentViewModel MakeDocument(TraceStepNumbering numbering, params int[] steps)
        {
            Global.Undo.Clear();
            var document = new DocumentViewModel { CaptureMode = CaptureMode.Screen, IncludeTraceStepsInTrackers = true };
            for (var i = 0; i < steps.Length; i++)
            {
                var screen = new ScreenViewModel { Title = "S" + (i + 1), Parent = document, ScreenWidth = 800, ScreenHeight = 600, IncludeInOutput = true };
                document.Screens.Add(screen);
                for (var j = 0; j < steps[i]; j++)
                    screen.Annotations.Add(new ActionViewModel { ActionDescription = screen.Title + "." + (j + 1) });
            }
            document.TraceStepNumbering = numbering;
            document.RenumberTreeSteps();
            return document;
        }

        // The steps' numbers as shown, screen by screen.
        private static string Numbers(DocumentViewModel document)
        {
            return string.Join(" | ", document.Screens.Select(s => string.Join(",", s.Actions.Cast<ActionViewModel>().Select(a => a.DisplayOrderNumber))));
        }

        // EditorViewModel.Undo/Redo: the stack, then the document renumbers.
        private static void Undo(DocumentViewModel document) { Global.Undo.Undo(); document.RenumberTreeSteps(); }
        private static void Redo(DocumentViewModel document) { Global.Undo.Redo(); document.RenumberTreeSteps(); }

        [Fact]
        public void PropertyChangeAddRemoveAndBatchAreUndoneAndRedone()
        {
            var document = MakeDocument(TraceStepNumbering.StartAtTwo, 2, 1);
            var first = document.Screens[0];
            var second = document.Screens[1];

            // A property change: the thumbnail's include toggle on a screen that isn't multi-selected.
            second.IncludeFromThumbnail();
            Assert.False(second.IncludeInOutput);
            Undo(document);
            Assert.True(second.IncludeInOutput);
            Redo(document);
            Assert.False(second.IncludeInOutput);

            // An add: the tree's Add on a screen makes a new step, numbered after the others.
            first.AddChild();
            Assert.Equal("1,2,3 | 4", Numbers(document));
            Undo(document);
            Assert.Equal("1,2 | 3", Numbers(document));
            Redo(document);
            Assert.Equal("1,2,3 | 4", Numbers(document));

            // A remove: deleting a step puts it back where it was.
            var step = (ActionViewModel)first.Actions[0];
            step.Delete();
            Assert.DoesNotContain(step, first.Annotations);
            Undo(document);
            Assert.Same(step, first.Annotations[0]);
            Redo(document);
            Assert.DoesNotContain(step, first.Annotations);

            // A batch: deleting the selected screen also selects its neighbour; one undo restores both.
            Assert.True(first.IsSelected);
            first.Delete();
            Assert.Equal(new[] { second }, document.Screens);
            Assert.True(second.IsSelected);
            Undo(document);
            Assert.Equal(new[] { first, second }, document.Screens);
            Assert.True(first.IsSelected && !second.IsSelected);
            Redo(document);
            Assert.Equal(new[] { second }, document.Screens);
            Assert.False(Global.Undo.DoesRedo);

            // The first step of a screen that holds none yet.
            var fresh = new ScreenViewModel { Parent = document };
            fresh.AddChild();
            Assert.Single(fresh.Actions);
        }

        [Theory]
        [InlineData(TraceStepNumbering.StartAtTwo, "1,2 | 3 | 4,5,6", "1,2 | 3,4,5 | 6", "1 | 2,3,4")]
        [InlineData(TraceStepNumbering.Bottom, "1,2 | 1 | 1,2,3", "1,2 | 1,2,3 | 1", "1 | 1,2,3")]
        public void MovingDeletingAndExcludingScreensRenumberTheSteps(TraceStepNumbering numbering, string start, string moved, string deleted)
        {
            var document = MakeDocument(numbering, 2, 1, 3);
            Assert.Equal(start, Numbers(document));

            var third = document.Screens[2];
            third.MoveUp();
            Assert.Equal(new[] { "S1", "S3", "S2" }, document.Screens.Select(s => s.Title));
            Assert.Equal(moved, Numbers(document));
            Assert.False(document.Screens[0].CanBeMovedUp);
            document.Screens[1].MoveDown();
            Assert.Equal(start, Numbers(document));

            // Excluding a screen from output keeps the numbers (the screen stays in the tree).
            document.Screens[1].IncludeFromThumbnail();
            Assert.Equal(start, Numbers(document));

            document.Screens[0].Delete();
            Assert.Equal(deleted, Numbers(document));
        }

        [Fact]
        public void TrackerTextListsTheScreensAndTheirSteps()
        {
            var document = MakeDocument(TraceStepNumbering.StartAtTwo, 2, 1);
            ((ActionViewModel)document.Screens[1].Actions[0]).ActionDescription = "Click &amp; wait";

            var text = document.GetTraceSteps();

            Assert.Equal(new[] { "[[H2]]1. S1", "[[H3]]1. S1.1", "[[H3]]2. S1.2", "", "[[H2]]2. S2", "[[H3]]3. Click & wait", "" },
                text.Replace("\r", "").Split('\n'));

            document.IncludeTraceStepsInTrackers = false;
            Assert.Equal("", document.GetTraceSteps());
        }

        // Only the model -> view model half loads here: ToModel reads ScreenViewModel.ScreenShot, a WPF type.
        [Fact]
        public void OpenedAnnotationKeepsItsPositionAndSize()
        {
            var document = new Document();
            var screen = new Screen { Title = "S1" };
            screen.Annotations.Add(new Callout { Left = 3, Top = 4, Width = 10, Height = 5 });
            document.Screens.Add(screen);

            var callout = (CalloutViewModel)DocumentModelMapper.ToViewModel(document).Screens[0].Annotations.Single();

            Assert.Equal((3.0, 4.0, 10.0, 5.0), (callout.ActualLeft, callout.ActualTop, callout.ActualWidth, callout.ActualHeight));
        }
    }
}
