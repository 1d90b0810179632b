/*
 * Declares loading, saving and deleting CLI options, either as typed CliOptions, as JSON text or
 * as a dictionary; ImplementedBy points at CliOptionsLoader.
 */
using System.Collections.Generic;
using Docker.Backend;
using Docker.Core;
using Docker.Core.di;
using Docker.WPF.Tracking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Docker.WPF
{
    [ImplementedBy(typeof(CliOptionsLoader))]
    public interface ICliOptionsLoader
    {
        CliOptions Get();

        string GetAsJson();

        Dictionary<string,object> GetAsDictionnary();

        void Save(CliOptions options);

        void Save(Dictionary<string, object> options);

        void Delete();
    }
}
