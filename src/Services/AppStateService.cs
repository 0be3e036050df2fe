/*
 * Holds shared client state: a cached salary document list and a loading flag whose changes are
 * pushed to subscribers through events.
 */
using System;
using System.Collections.Generic;
using Norsaro.EmployeeDossier.Domain.Document;
using Radzen;

namespace Norsaro.EmployeeDossier.WebAssembly.Client.Services
{
    public class AppStateService(DialogService dialogService)
    {

        /// <summary>
        /// Null until a component has loaded the documents.
        /// </summary>
        public List<SalaryDocument>? SalaryDocuments { get; set; }
        
        private bool _isLoading;
        public event Action OnChange;
        public event Action<bool> OnLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                // Only a real change raises OnLoading, so setting true twice fires the event once.
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnLoadingEvent(value);
                }
            }
        }

        /// <summary>
        /// Changes to SalaryDocuments raise nothing by themselves, so callers invoke this to notify
        /// OnChange subscribers.
        /// </summary>
        public void NotifyStateChanged() => OnChange?.Invoke();

        private void OnLoadingEvent(bool value) => OnLoading?.Invoke(value);
    }
}
