/*
 * Carries dialog settings (number format, language, help file and topic, parent window handle) and
 * exposes a native stack of window handles. Push stores a handle as a long, while pop and peek
 * wrap the native value in an IntPtr.
 */
using System;

namespace DalreLor
{
    public class DlgEnv
    {
        public lFormat numberFormat;
        public string lang;
        public string helpFile;
        public string helpTopic;
        public long hWndParent;

        public DlgEnv()
        {
            hWndParent = 0;
            numberFormat = lFormat.kDecimal;
        }
    }

    public class DlgEnvMatTree : DlgEnv
    {
        public bool bAll;
        public bool bFull;
        public string[] filter;
        public string[] phys;
    }


    public class Dlg
    {
        public unsafe static IntPtr stackPop()
        {
            IntPtr result = new IntPtr((void*)Module1.Dlg_stack_pop());
            return result;
        }

        public unsafe static IntPtr stackPeek()
        {
            IntPtr result = new IntPtr((void*)Module1.Dlg_stack_peek());
            return result;
        }

        public static void stackPush(IntPtr hWnd)
        {
            Module1.Dlg_stack_push((long)hWnd);
        }
    }
}
