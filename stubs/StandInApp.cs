// Stand-in for the app's exe (내컴의비서.exe), which is not in this repository: a program that starts
// and ends, so that run-now, the shortcuts, the Run value and the uninstall entry have a real program.
static class StandInApp
{
    static void Main()
    {
    }
}
