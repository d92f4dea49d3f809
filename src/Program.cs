/*
 * Sets UTF-8 console output, initializes application configuration, then runs MainForm's message
 * loop.
 */
namespace MELBETIX.Poc;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;

        ApplicationConfiguration.Initialize();
        Application.Run(new MainForm());
    }
}
