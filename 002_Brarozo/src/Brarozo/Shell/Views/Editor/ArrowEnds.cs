/*
 * Flag set for arrow ends; Both is Start | End, value 3.
 */
using System;

namespace Brarozo.Shell.Views.Editor
{
    [Flags]
    public enum ArrowEnds
    {
        None = 0,
        Start = 0x01,
        End = 0x02,
        Both = Start | End
    }
}
