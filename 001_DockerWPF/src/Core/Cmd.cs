using System;

namespace Docker.Core
{
    public class Cmd
    {
        public class Result
        {
            public int ExitCode { get; set; }
            public string StandardOutput { get; set; }
            public string ErrorOutput { get; set; }
        }

        public Result Run(string exe, string args, string input, int timeout) => throw new NotImplementedException();

        public void RunWindowed(string path, string args) => throw new NotImplementedException();
    }
}
