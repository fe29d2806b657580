/*
 * Template source language; CSharp is 0 and so the default.
 */
namespace RazorEngine
{
    public enum Language
    {
        CSharp,
        VisualBasic
    }
}
