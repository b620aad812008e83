namespace ExampleHost
{
    // Does the CAD host's part: loads the subassembly DLL, creates the class and calls its four methods.
    class Program
    {
        static void Main()
        {
            string dllFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "RStO12_Tafel_1_Zeile_3_V2019_1.dll");
            System.Type t = System.Reflection.Assembly.LoadFrom(dllFile).GetType("Subassembly.RStO12_Tafel_1_Zeile_3_V2019_1", true);
            object subassembly = System.Activator.CreateInstance(t);
            foreach (string method in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            {
                t.GetMethod(method).Invoke(subassembly, null);
            }
        }
    }
}
