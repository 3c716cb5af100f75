/*
 * Holds application-wide state (the settings store, the main AvalonEdit editor and a shared
 * offset), plus string-array helpers that treat empty strings as absent.
 */
using System;

namespace LFStudio
{
    public static class AppGlobals
    {
        public static SettingsStore AppSettings;
        public static ICSharpCode.AvalonEdit.TextEditor MainEditor;
        public static int CurOffset=0;

        public static bool LineConsist(string[] ls, string obj) 
        { 
            // An empty char array makes TrimEnd strip trailing white space, so "foo " matches an
            // entry "foo". The entries themselves are not trimmed, and empty entries never match.
            obj=obj.TrimEnd(new char[]{});
            bool fl = false; 
            for (int i = 0; i < ls.Length; i++) 
                if (ls[i]!="")
                    if (ls[i] == obj) 
                        fl = true; 
            return fl; 
        } 

        public static string[] DeleteEmptyElements(string[] astr) 
        { 
            string[] aret=new string[GetLengthArrayWithoutEmpty(astr)];
            int j=0;
            for (int i = 0; i < astr.Length; i++)
                if (astr[i]!="") 
                { 
                    aret[j] = astr[i]; 
                    j++; 
                } 
            return aret; 
        }

        public static int GetLengthArrayWithoutEmpty(string[] astr) 
        { 
            int j=0;
            for (int i = 0; i < astr.Length; i++)
                if (astr[i]!="") 
                    j++;
            return j; 
        }
    }
}
