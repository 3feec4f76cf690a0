// The phone program: plays the Android device that runs the app (see Stubs.Phone).
public static class Program
{
    public static int Main(string[] args) => Stubs.Phone.Run(args, System.Console.In, System.Console.Out);
}
