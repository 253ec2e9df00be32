/*
 * Models one endpoint check as an observable object, so a bound view updates when any stored field
 * changes. Each stored property writes through ObservableObject.Set, which assigns the field and
 * raises PropertyChanged only when the new value differs from the old one. IsValidResponse has no
 * field of its own and is worked out from HttpResponseMessage and Is404ValidResponse on each read.
 * Clone carries over only the four endpoint fields, so the template keeps no results and each copy
 * starts empty.
 */
using System;
using System.Net;
using System.Net.Http;
using GalaSoft.MvvmLight;

namespace ValleVex.ViewModel
{
    /// <summary>
    /// One endpoint check: SetupTests fills the template's URL, Description, Domain and
    /// Is404ValidResponse; each round runs a clone, and ExecuteTestAsync sets the results on it.
    /// </summary>
    public class Test : ObservableObject
    {
        #region Private Fields

        private string _Content;

        private string _Description;

        private string _Domain;

        /// <summary>
        /// Stays null until a response is stored, and IsValidResponse reads null here as having no
        /// response.
        /// </summary>
        private HttpResponseMessage _HttpResponseMessage;

        private string _IPAddresses;

        private bool _Is404ValidResponse;

        private bool _IsBlockedByDNSIssue;

        private bool _IsBlockedByFirewall;

        private bool _IsTestRunning;

        private string _Response;

        private long _ResponseTimeInMilliseconds;

        private bool _Success;

        /// <summary>
        /// A new Test holds DateTime.MinValue here until a time is set.
        /// </summary>
        private DateTime _TestDateTime;

        private string _URL;

        #endregion

        #region Public Properties

        public string Content
        {
            get => _Content;

            // Set compares the old and new values first, so assigning the same string again raises
            // no notification.
            set => Set(ref _Content, value);
        }

        public string Description
        {
            get => _Description;

            set => Set(ref _Description, value);
        }

        public string Domain
        {
            get => _Domain;

            set => Set(ref _Domain, value);
        }

        public HttpResponseMessage HttpResponseMessage
        {
            get => _HttpResponseMessage;

            set => Set(ref _HttpResponseMessage, value);
        }

        public string IPAddresses
        {
            get => _IPAddresses;

            set => Set(ref _IPAddresses, value);
        }

        /// <summary>
        /// Set for an endpoint that answers 404 Not Found when it is reachable.
        /// </summary>
        public bool Is404ValidResponse
        {
            get => _Is404ValidResponse;

            set => Set(ref _Is404ValidResponse, value);
        }

        public bool IsBlockedByDNSIssue
        {
            get => _IsBlockedByDNSIssue;

            set => Set(ref _IsBlockedByDNSIssue, value);
        }

        public bool IsBlockedByFirewall
        {
            get => _IsBlockedByFirewall;

            set => Set(ref _IsBlockedByFirewall, value);
        }

        public bool IsTestRunning
        {
            get => _IsTestRunning;

            set => Set(ref _IsTestRunning, value);
        }

        /// <summary>
        /// A success status code, or 404 Not Found where Is404ValidResponse is set; false while
        /// there is no response.
        /// </summary>
        public bool IsValidResponse
        {
            get
            {
                // The null check comes first, so the status code is read only when a response
                // exists. For example, 200 gives true, 404 gives true only when Is404ValidResponse
                // is set, and 500 gives false either way.
                return HttpResponseMessage != null
                    && (HttpResponseMessage.IsSuccessStatusCode
                        || (Is404ValidResponse && HttpResponseMessage.StatusCode == HttpStatusCode.NotFound));
            }
        }

        public string Response
        {
            get => _Response;

            set => Set(ref _Response, value);
        }

        public long ResponseTimeInMilliseconds
        {
            get => _ResponseTimeInMilliseconds;

            set => Set(ref _ResponseTimeInMilliseconds, value);
        }

        public bool Success
        {
            get => _Success;

            set => Set(ref _Success, value);
        }

        public DateTime TestDateTime
        {
            get => _TestDateTime;

            set => Set(ref _TestDateTime, value);
        }

        public string URL
        {
            get => _URL;

            set => Set(ref _URL, value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A fresh test from this template: the same endpoint and no results.
        /// </summary>
        public Test Clone()
        {
            // Result properties such as HttpResponseMessage, Success and Response keep their
            // defaults, so a clone's IsValidResponse stays false until a response is stored on it.
            return new Test()
            {
                URL = URL,
                Description = Description,
                Domain = Domain,
                Is404ValidResponse = Is404ValidResponse
            };
        }

        #endregion
    }
}
