namespace Brarozo.Shell.Views.Editor
{
    /// <summary>
    /// An annotation with text that is typed in right after it is drawn.
    /// </summary>
    internal interface IEditable
    {
        void FocusText();
    }
}
