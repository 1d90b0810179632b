using System;

namespace Docker.WPF
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            throw new NotImplementedException();
        }
    }
}
