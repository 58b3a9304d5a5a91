/*
 * Loads a text file of entries and sorts them into valid and invalid, each shown as a
 * semicolon-joined string. Without an organisation CVR, the whole list goes to the search
 * provider's CheckCprCvrList, whose result is the set of invalid entries. With one, a background
 * task looks entries up one at a time through _ngDpLookup, updates a progress label, fills
 * ValidNgDpData and stops when the cancel flag is set. A syntax-only check instead accepts 8- or
 * 10-digit numbers without any lookup. NgDpValidationProgressVisible doubles as a busy flag that
 * makes both check commands return early while a lookup run is in progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Win32;
using Model;
using Model.NgDP;
using Model.NgDP.Dto;

namespace ValidationForm
{
    class CprCvrListCheckViewModel : INotifyPropertyChanged
    {
        private readonly IRecipientSearchProvider _searchProvider;
        private readonly INgDpLookup _ngDpLookup;
        private readonly string _mailAddress;
        /// <summary>
        /// Selects the check path. When blank, the search provider is used; otherwise every lookup
        /// is made with this value as the second argument.
        /// </summary>
        private readonly string _orgCvr;
        private ICommand _loadFileCommand;
        private ICommand _checkDataCommand;
        private ICommand _cancelCheckDataCommand;
        private ICommand _checkDataSyntaxOnlyCommand;
        private string _fileName;
        private string _loadedData;
        private string _validData;
        private string _invalidData;
        private bool _ngDpValidationProgressVisible;
        private string _ngDpValidationProgressLabel;
        /// <summary>
        /// Written by the cancel command and read by the worker between entries, so a cancel takes
        /// effect before the next lookup rather than during the current one.
        /// </summary>
        private bool _cancelCheck;
        /// <summary>
        /// The worker thread adds to this list during a lookup run. The commands call Clear and Add
        /// on this same instance instead of using the setter, so no ValidNgDpData notification is
        /// raised for those changes.
        /// </summary>
        private List<ContactPointWrapperDto> _validNgDpData = new List<ContactPointWrapperDto>();

        public CprCvrListCheckViewModel(IRecipientSearchProvider searchProvider, INgDpLookup ngDpLookup, string mailAddress, string orgCvr)
        {
            _searchProvider = searchProvider;
            _ngDpLookup = ngDpLookup;
            _mailAddress = mailAddress;
            _orgCvr = orgCvr;
            // The syntax-only option is offered only when an organisation CVR was supplied.
            NgDpSyntaxOnlyValidationVisible = !string.IsNullOrWhiteSpace(orgCvr);
        }

        public bool NgDpSyntaxOnlyValidationVisible { get; set; }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public string NgDpValidationProgressLabel
        {
            get { return _ngDpValidationProgressLabel; }
            set
            {
                _ngDpValidationProgressLabel = value;
                OnPropertyChanged("NgDpValidationProgressLabel");
            }
        }

        public string LoadedData
        {
            get { return _loadedData; }
            set
            {
                _loadedData = value;
                OnPropertyChanged("LoadedData");
            }
        }

        public List<ContactPointWrapperDto> ValidNgDpData
        {
            get { return _validNgDpData; }
            set
            {
                _validNgDpData = value;
                OnPropertyChanged("ValidNgDpData");
            }
        }

        public string ValidData
        {
            get { return _validData; }
            set
            {
                _validData = value;
                OnPropertyChanged("ValidData");
            }
        }

        public string InvalidData
        {
            get { return _invalidData; }
            set
            {
                _invalidData = value;
                OnPropertyChanged("InvalidData");
            }
        }

        public bool NgDpValidationProgressVisible
        {
            get { return _ngDpValidationProgressVisible; }
            set
            {
                _ngDpValidationProgressVisible = value;
                OnPropertyChanged("NgDpValidationProgressVisible");
            }
        }

        public ICommand LoadFileCommand
        {
            get
            {
                return _loadFileCommand ?? (_loadFileCommand = new RelayCommand(p =>
                           {
                               var dialog = new OpenFileDialog();
                               var result = dialog.ShowDialog();
                               // ShowDialog returns true only when a file was chosen. Cancelling
                               // the dialog leaves the earlier data and file name in place.
                               if (result == true)
                               {
                                   // Open document
                                   LoadedData = File.ReadAllText(dialog.FileName);
                                   FileName = dialog.FileName;
                               }
                           }));
            }
        }

        public ICommand CheckDataCommand
        {
            get { 
                return _checkDataCommand ?? (_checkDataCommand = new RelayCommand(p =>
                           {
                               // While a registry check runs, its worker still fills the list.
                               if (NgDpValidationProgressVisible)
                               {
                                   return;
                               }
                               // The clear happens before the null check, so even with no file
                               // loaded the previous list of valid DTOs is emptied.
                               _validNgDpData.Clear();
                               if (LoadedData == null)
                               {
                                   return;
                               }
                               // Entries can be split by semicolon, comma or line break (CRLF or
                               // LF); empty pieces are dropped. Example: "1234567890;;12345678"
                               // gives two entries.
                               List<string> inputList = LoadedData.Split(new[] {";", ",", "\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries).ToList();

                               // On this path entries are passed as split, with no hyphen removal,
                               // trimming or de-duplication.
                               if (string.IsNullOrWhiteSpace(_orgCvr))
                               {

                                   _searchProvider.CheckCprCvrList(inputList, _mailAddress).ContinueWith(s =>
                                   {
                                       if (s.Exception == null)
                                       {
                                           // s.Result holds the invalid entries, and the valid
                                           // ones are the input minus those. Except also drops
                                           // duplicates: input "A;B;A" with result [B] gives
                                           // ValidData "A".
                                           InvalidData = s.Result.JoinToString(";");
                                           ValidData = inputList.Except(s.Result).JoinToString(";");
                                       }
                                       else
                                       {
                                           // On failure the error is only logged, and ValidData
                                           // and InvalidData keep their earlier values.
                                           Serilog.Log.Error(s.Exception, "Unexpected error checking CprCvrList");
                                       }
                                   });
                               }
                               else
                               {
                                   // The flag is reset so an earlier cancel does not stop this
                                   // run. The busy flag is set on the calling thread before the
                                   // task starts, so a second click during the run returns early.
                                   _cancelCheck = false;
                                   NgDpValidationProgressVisible = true;
                                   // Hyphens are removed and whitespace trimmed before
                                   // de-duplication, so "123456-7890" and "1234567890" become one
                                   // entry.
                                   List<string> elementsToCheck = inputList.Select(e => e.Replace("-","").Trim()).Distinct().ToList();
                                   var tf = new TaskFactory();
                                   tf.StartNew(() =>
                                   {
                                       var invalidData = new List<string>();
                                       var nr = 0;
                                       foreach (string element in elementsToCheck)
                                       {
                                           if (_cancelCheck)
                                           {
                                               break;
                                           }

                                           // Shows how many entries are finished before this one,
                                           // e.g. "0 af 5" while the first of five is being
                                           // checked. The property change is raised from the
                                           // worker thread.
                                           NgDpValidationProgressLabel = nr + " af " + elementsToCheck.Count;
                                           try
                                           {
                                               // Length alone picks the lookup. Ten characters
                                               // means a contact lookup, eight means an
                                               // organisation lookup, and any other length is
                                               // invalid without a lookup. Unlike the syntax-only
                                               // check, there is no digit test here.
                                               if (element.Length == 10)
                                               {
                                                   var contact = _ngDpLookup.LookupContact(element, _orgCvr);
                                                   // A contact counts as invalid when it is null, has
                                                   // no mailbox subscription, carries InfoOnError text,
                                                   // or its PublicRegistrationStatus is not REGISTERED
                                                   // (compared case-insensitively).
                                                   if (contact?.MailboxSubscription == null ||
                                                       !string.IsNullOrWhiteSpace(contact.InfoOnError) ||
                                                       !contact.MailboxSubscription.PublicRegistrationStatus.Equals(
                                                           "REGISTERED", StringComparison.InvariantCultureIgnoreCase))
                                                   {
                                                       invalidData.Add(element);
                                                   }
                                                   else
                                                   {
                                                       // Passes the entry, whether a NemSmsSubscription
                                                       // exists, and the contact's CprNumber, the last only
                                                       // when it is non-blank and differs from the entry;
                                                       // otherwise null.
                                                       _validNgDpData.Add(new ContactPointWrapperDto(null, null,
                                                           element, null, contact.NemSmsSubscription != null,
                                                           !string.IsNullOrWhiteSpace(contact.CprNumber) &&
                                                           contact.CprNumber != element
                                                           ? contact.CprNumber
                                                           : null));
                                                   }
                                               }
                                               else if (element.Length == 8)
                                               {
                                                   var org = _ngDpLookup.LookupOrganisation(element, _orgCvr);
                                                   if (org == null || !string.IsNullOrWhiteSpace(org.InfoOnError))
                                                   {
                                                       invalidData.Add(element);
                                                   }
                                                   else
                                                   {
                                                       _validNgDpData.Add(new ContactPointWrapperDto(null, null,
                                                           element, org.Name));
                                                   }
                                               }
                                               else
                                               {
                                                   invalidData.Add(element);
                                               }
                                           }
                                           catch (Exception)
                                           {
                                               // Any exception from a lookup marks just that entry
                                               // as invalid, and the loop moves on to the next one.
                                               invalidData.Add(element);
                                           }

                                           nr++;
                                       }

                                       // Cleared inside the worker after the loop, including after
                                       // a cancel. This happens before the continuation builds the
                                       // strings, and it re-enables both check commands.
                                       NgDpValidationProgressVisible = false;
                                       return invalidData;
                                   }).ContinueWith(s =>
                                   {
                                       // After a cancel, only entries handled before the break are
                                       // listed. Unprocessed entries appear in neither string.
                                       ValidData = ValidNgDpData.Select(d => d.Id).JoinToString(";");
                                       InvalidData = s.Result.JoinToString(";");
                                   });
                               }
                           }));
            }
        }

        public ICommand CheckDataSyntaxOnlyCommand
        {
            get
            {
                return _checkDataSyntaxOnlyCommand ?? (_checkDataSyntaxOnlyCommand = new RelayCommand(p =>
                {
                    if (NgDpValidationProgressVisible)
                    {
                        return;
                    }
                    _validNgDpData.Clear();
                    if (LoadedData == null)
                    {
                        return;
                    }
                    // Same separators and normalisation as the lookup path: hyphens removed,
                    // trimmed, duplicates dropped.
                    var distinct = LoadedData.Split(new[] { ";",",", "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(e => e.Replace("-","").Trim()).Distinct().ToList();
                    // An entry is valid when it has length 10 or 8 and parses as a long. So
                    // "12345678" passes, while "1234567a" and "123" fail.
                    var elementsToCheck = distinct.Where(i => (i.Length == 10 || i.Length == 8) && long.TryParse(i, out var _)).ToList();
                    _validNgDpData.AddRange(elementsToCheck.Select(i => new ContactPointWrapperDto(null, null, i)));
                    ValidData = elementsToCheck.JoinToString(";");
                    // The exact complement of the filter above, so every distinct entry lands in
                    // exactly one of the two strings.
                    InvalidData = distinct.Where(i => (i.Length != 10 && i.Length != 8) || !long.TryParse(i, out var _)).JoinToString(";");
                }));
            }
        }

        public ICommand CancelCheckDataCommand
        {
            get
            {
                return _cancelCheckDataCommand ?? (_cancelCheckDataCommand = new RelayCommand(p =>
                           {
                               // Only sets the flag, which the lookup worker reads. The
                               // search-provider and syntax-only checks do not read it.
                               _cancelCheck = true;
                           }));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
