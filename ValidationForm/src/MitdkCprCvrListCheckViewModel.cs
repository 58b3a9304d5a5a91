/*
 * A dialog view model checks a loaded text file of CPR/CVR numbers and splits the entries into
 * ValidData and InvalidData, both joined with semicolons, while also filling ValidMitdkData. When
 * there is no org CVR, CheckDataCommand sends the raw list to the search provider, which returns
 * the invalid entries. When there is an org CVR, a background task looks up each normalised entry
 * through IMitdkLookup, updates a progress label and stops when the cancel flag is set.
 * CheckDataSyntaxOnlyCommand judges entries locally by length and digits.
 * MitdkValidationProgressVisible doubles as the busy flag that keeps either check from starting
 * while a lookup runs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Win32;
using Model;
using Model.Mitdk;
using Model.Mitdk.Dto;
using Serilog;

namespace ValidationForm
{
    class MitdkCprCvrListCheckViewModel : INotifyPropertyChanged
    {
        private readonly IRecipientSearchProvider _searchProvider;
        private readonly IMitdkLookup _mitdkLookup;
        private readonly string _mailAddress;
        private readonly string _orgCvr;
        private ICommand _loadFileCommand;
        private ICommand _checkDataCommand;
        private ICommand _cancelCheckDataCommand;
        private ICommand _checkDataSyntaxOnlyCommand;
        private string _fileName;
        private string _loadedData;
        private string _validData;
        private string _invalidData;
        private bool _mitdkValidationProgressVisible;
        private string _mitdkValidationProgressLabel;
        /// <summary>
        /// CancelCheckDataCommand sets this flag and the worker reads it before each element, so a
        /// lookup already under way finishes before the loop stops.
        /// </summary>
        private bool _cancelCheck;

        public bool NgDpSyntaxOnlyValidationVisible { get; set; }

        public MitdkCprCvrListCheckViewModel(IRecipientSearchProvider searchProvider, IMitdkLookup mitdkLookup, string mailAddress, string orgCvr)
        {
            _searchProvider = searchProvider;
            _mitdkLookup = mitdkLookup;
            _mailAddress = mailAddress;
            _orgCvr = orgCvr;
            // The syntax-only option is offered only when an org CVR is present, matching the
            // lookup path it stands in for.
            NgDpSyntaxOnlyValidationVisible = !string.IsNullOrWhiteSpace(orgCvr);
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        public string MitdkValidationProgressLabel
        {
            get { return _mitdkValidationProgressLabel; }
            set
            {
                _mitdkValidationProgressLabel = value;
                OnPropertyChanged("MitdkValidationProgressLabel");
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

        /// <summary>
        /// The check commands clear and fill this list in place without raising PropertyChanged;
        /// the window reads it once the dialog has closed.
        /// </summary>
        private List<MitdkContactPointWrapperDto> _validMitdkData = new List<MitdkContactPointWrapperDto>();
        public List<MitdkContactPointWrapperDto> ValidMitdkData
        {
            get { return _validMitdkData; }
            set
            {
                _validMitdkData = value;
                OnPropertyChanged("ValidMitdkData");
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

        public bool MitdkValidationProgressVisible
        {
            get { return _mitdkValidationProgressVisible; }
            set
            {
                _mitdkValidationProgressVisible = value; OnPropertyChanged("MitdkValidationProgressVisible");
            }
        }

        public ICommand LoadFileCommand
        {
            get
            {
                return _loadFileCommand
                    ?? (_loadFileCommand = new RelayCommand(
                        p =>
                        {
                            var dlg = new OpenFileDialog();
                            var result = dlg.ShowDialog();
                            // ShowDialog returns a nullable bool, so a cancelled or closed dialog
                            // leaves the earlier data untouched.
                            if (result == true)
                            {
                                LoadedData = File.ReadAllText(dlg.FileName);
                                FileName = dlg.FileName;
                            }
                        }));
            }
        }

        public ICommand CheckDataCommand
        {
            get
            {
                return _checkDataCommand
                    ?? (_checkDataCommand = new RelayCommand(
                        p =>
                        {
                            // While an online check runs, its worker still fills the list.
                            if (MitdkValidationProgressVisible)
                            {
                                return;
                            }
                            // The list is cleared before the null check, so earlier results are
                            // dropped even when no file is loaded.
                            _validMitdkData.Clear();
                            if (LoadedData == null)
                            {
                                return;
                            }

                            // Splits on semicolon, comma, CRLF or LF; elements are not trimmed on
                            // this path.
                            var inputList = LoadedData.Split(new[] { ";", ",", "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
                            
                            // Without an org CVR, the raw, unnormalised entries go to the search
                            // provider in one call.
                            if (string.IsNullOrWhiteSpace(_orgCvr))
                            {
                                _searchProvider.CheckCprCvrList(inputList, _mailAddress).ContinueWith(s =>
                                {
                                    if (s.Exception == null)
                                    {
                                        // The provider's result is taken as the invalid entries.
                                        // Except also removes duplicates, so an input of "1;2;2;3"
                                        // with a result of {"3"} gives valid "1;2" and invalid
                                        // "3".
                                        InvalidData = s.Result.JoinToString(";");
                                        ValidData = inputList.Except(s.Result).JoinToString(";");
                                    }
                                    else
                                    {
                                        // On failure, the error is only logged and ValidData and
                                        // InvalidData keep their earlier values.
                                        Log.Error(s.Exception, "Unexpected error checking CprCvrList");
                                    }
                                });

                                // This path never shows progress, so the busy guard does not block
                                // a second provider call.
                                return;
                            }

                            // The cancel flag is reset before the busy flag goes up, so a cancel
                            // left over from an earlier run does not stop this one at once.
                            _cancelCheck = false;
                            MitdkValidationProgressVisible = true;
                            // Dashes are removed and whitespace trimmed before duplicates are
                            // dropped, so "123456-7890" and "1234567890" are looked up once as
                            // "1234567890".
                            var elementsToCheck = inputList.Select(e => e.Replace("-", "").Trim()).Distinct().ToList();
                            var factory = new TaskFactory();
                            factory.StartNew(() =>
                            {
                                var invalidElements = new List<string>();
                                int counter = 0;
                                foreach (var elementToCheck in elementsToCheck)
                                {
                                    if (_cancelCheck)
                                    {
                                        break;
                                    }
                                    // The label counts the elements already finished, so the first
                                    // of three shows "0 af 3", and the count never reaches the
                                    // total while the loop runs.
                                    MitdkValidationProgressLabel = counter.ToString() + " af " + elementsToCheck.Count.ToString();
                                    try
                                    {
                                        // Length alone picks the lookup: 10 characters are looked
                                        // up as a contact and 8 as an organisation; any other
                                        // length is invalid without a lookup, and there is no
                                        // digit check here.
                                        if (elementToCheck.Length == 10)
                                        {
                                            var foundContact = _mitdkLookup.LookupContact(elementToCheck, _orgCvr);
                                            // A match counts only when a result came back and its
                                            // InfoOnError is blank.
                                            if (foundContact != null &&
                                                string.IsNullOrWhiteSpace(foundContact.InfoOnError))
                                            {
                                                // A CPR number from the lookup that differs from the
                                                // entry is kept in the DTO; otherwise the argument
                                                // is null.
                                                var differentCprNumber = !string.IsNullOrWhiteSpace(foundContact.CprNumber) && foundContact.CprNumber != elementToCheck
                                                    ? foundContact.CprNumber
                                                    : null;
                                                _validMitdkData.Add(new MitdkContactPointWrapperDto(null, null,
                                                    elementToCheck, null, false, differentCprNumber));
                                            }
                                            else
                                            {
                                                invalidElements.Add(elementToCheck);
                                            }
                                        }
                                        else if (elementToCheck.Length == 8)
                                        {
                                            var foundOrganisation = _mitdkLookup.LookupOrganisation(elementToCheck, _orgCvr);
                                            if (foundOrganisation != null &&
                                                string.IsNullOrWhiteSpace(foundOrganisation.InfoOnError))
                                            {
                                                _validMitdkData.Add(new MitdkContactPointWrapperDto(null, null,
                                                    elementToCheck, foundOrganisation.Name, false, null));
                                            }
                                            else
                                            {
                                                invalidElements.Add(elementToCheck);
                                            }
                                        }
                                        else
                                        {
                                            invalidElements.Add(elementToCheck);
                                        }
                                    }
                                    catch (System.Exception)
                                    {
                                        // Any exception from a lookup marks only that element as
                                        // invalid, and the loop moves on.
                                        invalidElements.Add(elementToCheck);
                                    }

                                    counter++;
                                }
                                // This is cleared inside the worker after a normal finish or a
                                // cancel, which lets the check commands run again.
                                MitdkValidationProgressVisible = false;

                                // After a cancel, the unchecked elements appear in neither the
                                // valid nor the invalid output.
                                return invalidElements;
                            }).ContinueWith(s =>
                            {
                                // ValidData is rebuilt from the DTO Ids in the shared list, while
                                // InvalidData comes from the worker's result.
                                ValidData = ValidMitdkData.Select(d => d.Id).JoinToString(";");
                                InvalidData = s.Result.JoinToString(";");
                            });
                        }));
            }
        }

        public ICommand CheckDataSyntaxOnlyCommand
        {
            get
            {
                return _checkDataSyntaxOnlyCommand
                       ?? (_checkDataSyntaxOnlyCommand = new RelayCommand(
                           p =>
                           {
                               if (MitdkValidationProgressVisible)
                               {
                                   return;
                               }
                               _validMitdkData.Clear();
                               if (LoadedData == null)
                               {
                                   return;
                               }
                               // Entries are split and normalised the same way as on the lookup
                               // path, including duplicate removal.
                               var elementsToCheck = LoadedData.Split(new[] { ";", ",", "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries)
                                    .Select(e => e.Replace("-", "").Trim()).Distinct().ToList();
                               // An entry is valid when it has 8 or 10 characters and parses as a
                               // long; "12345678" passes, while "1234567" and "12AB5678" fail.
                               var validElements = elementsToCheck
                                   .Where(i => ((i.Length == 8 || i.Length == 10) && long.TryParse(i, out _))).ToList();
                               _validMitdkData.AddRange(validElements.Select(i => new MitdkContactPointWrapperDto(null, null,
                                   i, null, false, null)));
                               ValidData = validElements.JoinToString(";");
                               // This filter is the exact negation of the valid filter, so every
                               // entry lands in one of the two outputs.
                               InvalidData = elementsToCheck
                                   .Where(i => ((i.Length != 8 && i.Length != 10) || !long.TryParse(i, out _))).JoinToString(";");
                           }));
            }
        }

        public ICommand CancelCheckDataCommand
        {
            get
            {
                return _cancelCheckDataCommand
                       ?? (_cancelCheckDataCommand = new RelayCommand(
                           p =>
                           {
                               // The flag only affects the lookup loop at its next element; the
                               // provider and syntax-only paths never read it.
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
