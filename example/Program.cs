// Stands in for the ERP client that loads the control: it creates DrameVia.Contacts, calls the
// public method named by the first argument with the settings file's path and an empty extended
// path (true or false for GetOutlookContacts), and prints the string the method returns.
using System;

namespace DrameVia.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            using (Contacts contacts = new Contacts())
            {
                object[] parameters = args[0] == "GetOutlookContacts" ? new object[] { bool.Parse(args[1]) } : new object[] { args[1], string.Empty };
                Console.WriteLine(typeof(Contacts).GetMethod(args[0]).Invoke(contacts, parameters));
            }
        }
    }
}
