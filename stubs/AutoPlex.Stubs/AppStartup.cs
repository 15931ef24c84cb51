// Stand-in for the program's hidden-string table. The real table is not rebuilt and no text is
// decoded: each number gives its own placeholder, which never throws and holds no ':'.
public static class AppStartup
{
    public static string DecodeString(int number) => "hidden-" + number;

    public static string smethod_20(int number) => "hidden-" + number;
}
