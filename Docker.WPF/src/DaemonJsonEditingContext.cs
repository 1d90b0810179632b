/*
 * Keeps daemon settings JSON text and a form view of it (an experimental flag plus lists of
 * insecure registries and registry mirrors) in step in both directions. Setting Json parses the
 * text into the form fields, and editing a form field rebuilds the text by merging the form values
 * into the current object, leaving its other properties in place. Both directions run under one
 * shared guard, so a change raised while either is running is dropped instead of bouncing back.
 * After each pass the injected settings handler validates the text, and the text is compared with
 * the handler's current daemon JSON to set the flags the UI binds to.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Docker.WPF
{
    public class DaemonJsonEditingContext : BindableBase
    {
        // We have these _rebuildingOrParsingJson hacks to avoid
        // this situation:
        // *user modifies json text fields
        // *json is rebuilt due to property change updates
        //   within the EditableStrings within this class
        // *json is parsed again, which updates the EditableStrings again
        private bool _rebuildingOrParsingJson;

        /// <summary>
        /// Raw editor text. It stays null until first set; parsing treats null as empty text, which
        /// is reported as a parse error, while rebuilding starts from an empty object.
        /// </summary>
        private string _json;

        /// <summary>
        /// Try to parse incoming json and display as strong type
        /// </summary>
        public string Json
        {
            get
            {
                return _json;
            }
            set
            {
                // Setting Json from RebuildJson also lands here, but ParseJson then returns at
                // once because the guard is still set. So rebuilt text does not refill the form;
                // RebuildJson runs the handler's validation itself.
                _json = value;
                OnPropertyChanged(nameof(Json));
                ParseJson();
            }
        }

        /// <summary>
        /// Runs the action only when no parse or rebuild is already running; a nested call returns
        /// silently. The finally clears the guard even when the action throws, otherwise one
        /// failure would block every later update.
        /// </summary>
        private void RebuildOrParseJson(Action a)
        {
            if (_rebuildingOrParsingJson)
            {
                return;
            }

            _rebuildingOrParsingJson = true;
            try
            {
                a();
            }
            finally
            {
                _rebuildingOrParsingJson = false;
            }
        }

        private void ParseJson()
        {
            RebuildOrParseJson(() =>
            {
                try
                {
                    var tmpJobj = JObject.Parse(_json ?? "");

                    // The Experimental setter calls RebuildJson, which the guard skips here. A
                    // non-scalar "experimental" value fails the JValue cast and lands in the
                    // general catch below.
                    if (tmpJobj.TryGetValue("experimental", out JToken experimental))
                    {
                        Experimental = ((JValue)experimental).Value<bool>();
                    }
                    else
                    {
                        Experimental = false;
                    }

                    // Lists are only cleared after the text parsed, so invalid text leaves the
                    // previous rows in the form. A missing or non-array property leaves the list
                    // empty, and non-scalar items are skipped by OfType.
                    _insecureRegistries.Clear();
                    if (tmpJobj.TryGetValue("insecure-registries", out JToken insecureRegistries))
                    {
                        if (insecureRegistries is JArray jInsecureRegistries)
                        {
                            foreach (var x in jInsecureRegistries.OfType<JValue>())
                            {
                                _insecureRegistries.Add(new EditableString(OnInsecureRegistryChanged)
                                {
                                    Value = x.Value<string>()
                                });
                            }
                        }
                    }
                    // Any row callback reaching OnInsecureRegistryChanged during this parse finds
                    // the guard set and skips cleanup, so cleanup runs once here after the list is
                    // filled.
                    CleanupInsecureRegistries();

                    _registryMirrors.Clear();
                    if (tmpJobj.TryGetValue("registry-mirrors", out JToken registryMirrors))
                    {
                        if (registryMirrors is JArray jRegistryMirrors)
                        {
                            foreach (var x in jRegistryMirrors.OfType<JValue>())
                            {
                                _registryMirrors.Add(new EditableString(OnRegistryMirrorChanged)
                                {
                                    Value = x.Value<string>()
                                });
                            }
                        }
                    }
                    CleanupRegistryMirrors();


                    // Validate and toggle UI on validation
                    ValidateJson();

                    // Always compare actual JSON
                    JObject tmpDaemonJobj = null;
                    try
                    {
                        // If the handler's JSON is unavailable or unparsable, tmpDaemonJobj stays
                        // null; DeepEquals against null is false, so any parsed text then counts
                        // as changed.
                        tmpDaemonJobj = JObject.Parse(_daemonSettingsHandler.GetDaemonJson());
                    }
                    catch
                    {
                        // ignore
                    }

                    // SettingsHaveChanged means user has updated form fields
                    // compared to existing configuration
                    SettingsHaveChanged = !JToken.DeepEquals(tmpJobj, tmpDaemonJobj);

                    // HasChangedIsValid means user has updated text fields
                    // and this form of config validates, so the changes
                    // can be applied
                    HasChangedIsValid = SettingsHaveChanged && IsJsonValid;


                }
                catch (JsonReaderException jre)
                {
                    // Path is empty for errors at the root; a failure inside the second mirror
                    // entry gives, e.g., "Near 'registry-mirrors[1]' Line: 4, Column: 7".
                    // ValidateJson and the change comparison are not reached on this path.
                    string lineLocation = "";
                    if (jre.Path != "")
                    {
                        lineLocation = $"Near '{jre.Path}' ";
                    }

                    ErrorVisibility = Visibility.Visible;
                    ParsingError = $"{lineLocation}Line: {jre.LineNumber}, Column: {jre.LinePosition}";
                    IsJsonValid = false;
                    HasChangedIsValid = false;
                }
                catch (Exception e)
                {
                    ErrorVisibility = Visibility.Visible;
                    ParsingError = e.Message;
                    IsJsonValid = false;
                    HasChangedIsValid = false;
                }
            });
        }

        /// <summary>
        /// Runs the handler's validation on the current text and shows its result.
        /// </summary>
        private void ValidateJson()
        {
            // A warning shows its message but keeps the text valid so it can still be applied; an
            // error blocks applying. Any other severity hides the banner without clearing the old
            // ParsingError text.
            var validate = _daemonSettingsHandler.Validate(_json);
            var severity = validate.Item1;
            var msg = validate.Item2;
            if (severity == DaemonOptionsValidator.Severity.Warning)
            {
                ErrorVisibility = Visibility.Visible;
                ParsingError = msg;
                IsJsonValid = true;
            }
            else if (severity == DaemonOptionsValidator.Severity.Error)
            {
                ErrorVisibility = Visibility.Visible;
                ParsingError = msg;
                IsJsonValid = false;
            }
            else
            {
                ErrorVisibility = Visibility.Collapsed;
                IsJsonValid = true;
            }
        }

        private Visibility _errorVisibility = Visibility.Collapsed;
        public Visibility ErrorVisibility
        {
            get
            {
                return _errorVisibility;
            }
            set
            {
                _errorVisibility = value;
                OnPropertyChanged(nameof(ErrorVisibility));
            }
        }

        private bool _isJsonValid;
        public bool IsJsonValid
        {
            get
            {
                return _isJsonValid;
            }
            set
            {
                _isJsonValid = value;
                OnPropertyChanged(nameof(IsJsonValid));
            }
        }


        /// <summary>
        /// A plain field, so changes raise no notification; HasChangedIsValid is what carries the
        /// result to bindings.
        /// </summary>
        public bool SettingsHaveChanged;


        private bool _hasChangedIsValid;
        /// <summary>
        /// True only when the text differs from the daemon JSON and validation reported no error;
        /// warnings still allow it.
        /// </summary>
        public bool HasChangedIsValid
        {
            get
            {
                return _hasChangedIsValid;
            }
            set
            {
                _hasChangedIsValid = value;
                OnPropertyChanged(nameof(HasChangedIsValid));
            }
        }

        /// <summary>
        /// Supplies both the validation and the current daemon JSON; every parse and every rebuild
        /// queries it again.
        /// </summary>
        private readonly IDaemonSettingsHandler _daemonSettingsHandler;

        private string _parsingError;
        public string ParsingError
        {
            get
            {
                return _parsingError;
            }
            set
            {
                _parsingError = value;
                OnPropertyChanged(nameof(ParsingError));
            }
        }

        private bool _experimental;
        public bool Experimental
        {
            get
            {
                return _experimental;
            }
            set
            {
                _experimental = value;
                OnPropertyChanged(nameof(Experimental));
                // Every change rewrites the text, except during a parse or rebuild, where the
                // guard drops the call.
                RebuildJson();
            }
        }

        /// <summary>
        /// Exposed only as IEnumerable so callers cannot add or remove rows; CleanupEditableList
        /// and ParseJson alone manage the row count.
        /// </summary>
        private readonly ObservableCollection<EditableString> _insecureRegistries = new ObservableCollection<EditableString>();
        public IEnumerable<EditableString> InsecureRegistries => _insecureRegistries;

        private readonly ObservableCollection<EditableString> _registryMirrors = new ObservableCollection<EditableString>();
        public IEnumerable<EditableString> RegistryMirrors => _registryMirrors;

        /// <summary>
        /// No parse happens here, so the lists hold no rows and Experimental is false until Json is
        /// first set.
        /// </summary>
        internal DaemonJsonEditingContext(IDaemonSettingsHandler daemonSettingsHandler)
        {
            _daemonSettingsHandler = daemonSettingsHandler;
        }

        /// <summary>
        /// The text is rebuilt first, and cleanup then adjusts the rows. The guard check skips
        /// cleanup when the callback fires inside a parse or rebuild, where ParseJson runs its own
        /// cleanup afterwards.
        /// </summary>
        private void OnInsecureRegistryChanged(EditableString obj)
        {
            RebuildJson();
            if (!_rebuildingOrParsingJson)
            {
                CleanupInsecureRegistries();
            }
        }

        private void OnRegistryMirrorChanged(EditableString obj)
        {
            RebuildJson();
            if (!_rebuildingOrParsingJson)
            {
                CleanupRegistryMirrors();
            }
        }

        private void CleanupInsecureRegistries()
        {
            CleanupEditableList(_insecureRegistries, OnInsecureRegistryChanged);
        }

        private void CleanupRegistryMirrors()
        {
            CleanupEditableList(_registryMirrors, OnRegistryMirrorChanged);
        }

        /// <summary>
        /// Keeps at least three rows with exactly one empty row at the end. Typing "c" into the
        /// last of ["a","b",""] gives ["a","b","c"], and a fourth empty row is added. Clearing it
        /// again gives ["a","b","",""], and the trailing pair collapses back to three rows. Empty
        /// rows in the middle are kept. Only the first empty row shows the blueprint, so
        /// ["","x",""] shows it on index 0.
        /// </summary>
        private static void CleanupEditableList(IList<EditableString> lst, Action<EditableString> onChange)
        {
            // Min size 3
            // Last element should always be empty
            while (lst.Count < 3)
            {
                lst.Add(new EditableString(onChange));
            }

            if (!string.IsNullOrEmpty(lst[lst.Count - 1].Value))
            {
                lst.Add(new EditableString(onChange));
            }

            while (lst.Count > 3 && 
                string.IsNullOrEmpty(lst[lst.Count - 1].Value) &&
                string.IsNullOrEmpty(lst[lst.Count - 2].Value))
            {
                lst.RemoveAt(lst.Count - 1);
            }

            // Set alternate on every other element

            bool foundEmptyValue = false;
            for (int i = 0; i < lst.Count; i++)
            {
                // Odd indexes are marked alternate: false, true, false for three rows.
                lst[i].IsAlternate = (i % 2 == 1);

                if (!foundEmptyValue && string.IsNullOrEmpty(lst[i].Value))
                {
                    foundEmptyValue = true;
                    lst[i].ShowBluePrint = Visibility.Visible;
                }
                else
                {
                    lst[i].ShowBluePrint = Visibility.Collapsed;
                }

            }
        }

        private void RebuildJson()
        {
            RebuildOrParseJson(() =>
            {
                try
                {
                    // Starting from the current text keeps every property the form does not
                    // manage. Unparsable text throws into the catch below, so the form edit is not
                    // written into it.
                    var tmpJobj = JObject.Parse(_json ?? "{}");

                    // An existing property is overwritten even with false, but a missing one is
                    // only added when the flag is true, so an unchecked box never adds
                    // "experimental": false.
                    var experimentalProp = tmpJobj.Property("experimental");
                    if(experimentalProp != null)
                    {
                        experimentalProp.Value = new JValue(Experimental);
                    }
                    else if (Experimental)
                    {
                        tmpJobj.Add("experimental", new JValue(true));
                    }
                  
                    MergeIntoJProperty(tmpJobj, _insecureRegistries, "insecure-registries");
                    MergeIntoJProperty(tmpJobj, _registryMirrors, "registry-mirrors");

                    Json = tmpJobj.ToString();
                    // The nested ParseJson call is skipped by the guard, so the rebuilt text is
                    // validated here.
                    ValidateJson();

                    // Always compare actual JSON
                    JObject tmpDaemonJobj = null;
                    try
                    {
                        tmpDaemonJobj = JObject.Parse(_daemonSettingsHandler.GetDaemonJson());
                    }
                    catch
                    {
                        // ignore
                    }

                    // tmpJobj is the object just serialised into Json, so this compares the
                    // rebuilt text with the daemon's.
                    SettingsHaveChanged = !JToken.DeepEquals(tmpJobj, tmpDaemonJobj);
                    HasChangedIsValid = SettingsHaveChanged && IsJsonValid;
                }
                catch (Exception e)
                {
                    ErrorVisibility = Visibility.Visible;
                    ParsingError = e.Message;
                    IsJsonValid = false;
                    HasChangedIsValid = false;
                }
            });
        }

        /// <summary>
        /// Writes the non-blank row values as a string array. Count is zero only when the list has
        /// no rows at all, e.g. before the first parse, and then the property is removed. Rows that
        /// are all blank instead write an empty array. For example, rows ["a","  ",""] produce
        /// ["a"], and values with surrounding spaces are kept as typed.
        /// </summary>
        private static void MergeIntoJProperty(JObject jobj, ICollection<EditableString> source, string propertyName)
        {
            var jProp = jobj.Property(propertyName);

            if (source.Count == 0)
            {
                if (jProp != null)
                {
                    jobj.Remove(propertyName);
                }
                return;
            }

            var jArray = new JArray();
            foreach (var x in source.Where(r => !string.IsNullOrWhiteSpace(r.Value)).Select(r => r.Value))
            {
                jArray.Add(new JValue(x));
            }

            if (jProp != null)
            {
                // Replacing the value keeps the property's position in the object; a new property
                // is appended at the end.
                jProp.Value = jArray;
                return;
            }

            jobj.Add(propertyName, jArray);
        }
    }
}
