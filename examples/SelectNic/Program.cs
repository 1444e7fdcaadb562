using System;
using System.Net.NetworkInformation;

// Shows the network card dialog and prints the chosen card.
static class Program
{
    [STAThread]
    static void Main()
    {
        NetworkInterface nic = SelectNetworkCardDialog.ShowSelectNicDialog(null);
        Console.WriteLine(nic == null ? "No network card chosen." : string.Format("{0} ({1})", nic.Name, nic.Id));
    }
}
