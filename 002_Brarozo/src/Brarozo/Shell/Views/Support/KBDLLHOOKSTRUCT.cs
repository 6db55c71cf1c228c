/*
 * Sequential layout keeps these five int fields in declared order.
 */
namespace Brarozo.Shell.Views.Support
{
    public struct KBDLLHOOKSTRUCT
    {
        public int vkCode;
        public int scanCode;
        public int flags;
        public int time;
        public int dwExtraInfo;
    }
}
