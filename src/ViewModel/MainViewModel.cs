/*
 * Backs the main window of a connectivity checker: a fixed list of HTTP endpoints is probed, each
 * outcome sorted as passed, DNS blocking, DNS failure or firewall blocking, and counts and elapsed
 * time are shown. StartTests clones every template into TestResults each round, runs the clones
 * together through ExecuteTestAsync and logs failures once the round ends; it repeats until
 * StopTests cancels the shared token source, or stops after one round when asked. A
 * DispatcherTimer and Stopwatch created by StartTests drive UpdateStats each second, and StopTests
 * and Reset tear them down. Results can be copied, opened as a text report, or listed as domains
 * to allow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using ValleVex.Helpers;

namespace ValleVex.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public partial class MainViewModel : ViewModelBase
    {
        
        #region Private Fields        

        /// <summary>
        /// True while a run is in progress; set by StartTests, cleared by StopTests or at the end
        /// of a single round.
        /// </summary>
        private bool _IsBusy;

        /// <summary>
        /// Measures a run's elapsed time for Time; null outside a run, and UpdateStats needs it
        /// set.
        /// </summary>
        private System.Diagnostics.Stopwatch _Stopwatch;

        /// <summary>
        /// Every clone run so far, in start order; GatherResults reads its first and last entries
        /// as the start and end of testing.
        /// </summary>
        private ObservableCollection<Test> _TestResults;

        /// <summary>
        /// Templates built by SetupTests; StartTests runs clones of them, not these objects.
        /// </summary>
        private List<Test> _Tests;

        private int _TestsExecuted;

        private int _TestsFailed;

        private int _TestsPassed;

        private TimeSpan _Time;

        /// <summary>
        /// Ticks once a second during a run to refresh the stats; null when no run is active.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _Timer;
        /// <summary>
        /// Static, so all instances share it; StartTests replaces it on each start and StopTests
        /// cancels whichever is current.
        /// </summary>
        private static CancellationTokenSource _tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Read after each round to pick a 5-second pause instead of 60 seconds, so a change takes
        /// effect at the next pause.
        /// </summary>
        private bool isRapidTesting;

        /// <summary>
        /// Version shown to the view; it is fixed here, apart from the assembly version in the log
        /// header.
        /// </summary>
        private Version currentVersion = new Version("3.1");

        #endregion

        #region Constructors

        public MainViewModel()
        {
            // ORs TLS 1.2 into the process-wide allowed protocols, keeping any already enabled,
            // before any request is made.
            System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            // In the designer the templates go straight into TestResults with sample states and
            // counts so the view can be previewed; no request is sent and no session header is
            // logged.
            if (IsInDesignMode)
            {
                SetupTests();

                Tests.ForEach(TestResults.Add);

                TestsPassed = 10;
                TestsFailed = 7;
                Time = TimeSpan.FromMinutes(34);
                TestResults[0].Success =true;

                TestResults[1].Success = true;

                TestResults[2].Success = false;
                TestResults[2].IsBlockedByDNSIssue = true;

                TestResults[3].Success = true;

                TestResults[4].IsBlockedByFirewall = true;
                TestResults[4].Success = false;
                TestResults[5].IsTestRunning = true;

                TestResults[6].Success = true;

                TestResults[7].Success = true;

            }
            else
            {
                // At run time the log gets a session header, the templates are built, and Reset
                // leaves empty results and zero counts before the first start.
                TesterLog.WriteSessionHeader();

                SetupTests();

                Reset();
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Each get returns a new command bound to a private method; none is given a CanExecute
        /// condition, so each is always enabled.
        /// </summary>
        public RelayCommand CommandCopyResults
        {
            get { return (new RelayCommand(CopyResults)); }
        }

        /// <summary>
        /// The bound bool becomes runOnlyOnce: true runs one round, false repeats rounds until
        /// stopped.
        /// </summary>
        public RelayCommand<bool> CommandExecuteTests
        {
            get { return (new RelayCommand<bool>(StartTests)); }
        }

        public RelayCommand CommandReset
        {
            get { return (new RelayCommand(Reset)); }
        }

        public RelayCommand CommandStopTests
        {
            get { return (new RelayCommand(StopTests)); }
        }

        public RelayCommand CommandViewResults
        {
            get { return (new RelayCommand(ViewResults)); }
        }

        public RelayCommand CommandViewFirewallRules
        {
            get { return (new RelayCommand(ViewFirewallRules)); }
        }

        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }

            set
            {
                Set(ref _IsBusy, value);
            }
        }

        public bool IsRapidTesting
        {
            get => this.isRapidTesting;

            set => Set(ref this.isRapidTesting, value);
        }

        public ObservableCollection<Test> TestResults
        {
            get
            {
                return _TestResults;
            }

            set
            {
                Set(ref _TestResults, value);
            }
        }
        public List<Test> Tests
        {
            get
            {
                return _Tests;
            }

            set
            {
                Set(ref _Tests, value);
            }
        }
        public int TestsExecuted
        {
            get
            {
                return _TestsExecuted;
            }

            set
            {
                Set(ref _TestsExecuted, value);
            }
        }

        public int TestsFailed
        {
            get
            {
                return _TestsFailed;
            }

            set
            {
                Set(ref _TestsFailed, value);
            }
        }

        public int TestsPassed
        {
            get
            {
                return _TestsPassed;
            }

            set
            {
                Set(ref _TestsPassed, value);
            }
        }

        public TimeSpan Time
        {
            get
            {
                return _Time;
            }

            set
            {
                Set(ref _Time, value);
            }
        }

        /// <summary>
        /// Raises the change by hand rather than through Set, so it fires even when the same value
        /// is assigned.
        /// </summary>
        public Version CurrentVersion
        {
            get => currentVersion;

            set
            {
                currentVersion = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Puts the GatherResults report on the clipboard and confirms with a toast.
        /// </summary>
        private void CopyResults()
        {
            Clipboard.SetText(GatherResults());

            ToastHelper.ShowInformation("Results Copied to Clipboard.");
        }

        /// <summary>
        /// Builds a table of every template's description and domain, each marked as needing TCP
        /// 80/443, in the order SetupTests added them.
        /// </summary>
        private string GatherFirewallRules()
        {
            StringBuilder sb = new StringBuilder();

            string seperator = "---------------------------------------------------------------------";
            sb.AppendLine(seperator);
            sb.AppendLine("Belronix Connection Required Domain Access");
            sb.AppendLine(seperator);
            int columnWidth = 25;
            Tests.ForEach(test =>
            {
                // Descriptions are padded to 25 characters and domains to 50, so "Packages" gets
                // 17 spaces; a description over 25 or a domain over 50 characters makes the count
                // negative and new string throws ArgumentOutOfRangeException.
                sb.AppendLine($"{test.Description}{new string(' ', columnWidth - (test.Description.Length))} : {test.Domain}{new string(' ', 50 - test.Domain.Length)} : TCP 80/443 HTTP/S");
            });

            return sb.ToString();
        }

        /// <summary>
        /// Report of the machine and of failed runs: user, domain, machine and OS, then the counts,
        /// then one comma-separated line per failure.
        /// </summary>
        private string GatherResults()
        {
            StringBuilder sb = new StringBuilder();

            string seperator = "---------------------------------------------------------------------";
            sb.AppendLine(seperator);
            sb.AppendLine("ValleVex Failures");
            sb.AppendLine(seperator);

            sb.AppendLine("User: " + System.Environment.UserName);
            sb.AppendLine("Domain: " + Environment.UserDomainName);
            sb.AppendLine("Machine: " + Environment.MachineName);
            sb.AppendLine($"Version: {Environment.OSVersion}");

            sb.AppendLine(seperator);

            // Times come from the first and last entries' TestDateTime; with no results both
            // null-conditional calls give null and the string is just a single space.
            string start = TestResults.FirstOrDefault()?.TestDateTime.ToString("d") + " " + TestResults.FirstOrDefault()?.TestDateTime.ToString("T");

            string stop = TestResults.LastOrDefault()?.TestDateTime.ToString("d") + " " + TestResults.LastOrDefault()?.TestDateTime.ToString("T");

            sb.AppendLine($"Tests Started:{start}");
            // Completed counts every entry, running ones included, while Failed leaves out those
            // still running.
            sb.AppendLine($"Tests Completed:{TestResults.Count()}");
            sb.AppendLine($"Tests Passed:{TestResults.Count(d => d.Success)}");
            sb.AppendLine($"Tests Failed:{TestResults.Count(d => d.Success == false && !d.IsTestRunning)}");
            sb.AppendLine($"Tests Ended:{stop}");

            sb.AppendLine(seperator);
            // Runs still in progress are not failures yet, so they are left out of the list.
            var failures = TestResults.Where(d => d.Success == false && !d.IsTestRunning).ToList();

            failures.ForEach(t => sb.AppendLine($"{t.TestDateTime.ToString("d")}, {t.TestDateTime.ToString("T")}, {t.Description}, {t.ResponseTimeInMilliseconds}, {t.Response}, Domain Blocked = {t.Domain}"));

            sb.AppendLine(seperator);

            return (sb.ToString());
        }

        private async  Task<Test> ExecuteTestAsync(CancellationToken cancellationToken, Test test)
        {

            ToastHelper.ClearToasts();

            // Once the shared source is cancelled, a test not yet started is returned unchanged
            // and is never marked running.
            if (_tokenSource.IsCancellationRequested)
                return test;

            test.IsTestRunning = true;
            // Start time, used in reports and the failure log; set before the request so it marks
            // when the probe began.
            test.TestDateTime = DateTime.Now;

            Stopwatch stopWatch = Stopwatch.StartNew();

            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    using (HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Get, test.URL))
                    {
                        // Cancellation or an HttpClient timeout throws TaskCanceledException here; a
                        // timeout is checked below like a failed request, while a cancellation is
                        // not caught and ends the round's WhenAll in StartTests.
                        using (HttpResponseMessage httpResponse = await httpClient.SendAsync(httpRequestMessage, cancellationToken))
                        {
                            // The body is read before the response is disposed and is stored on
                            // the clone as Content.
                            string content = await httpResponse.Content.ReadAsStringAsync();

                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                test.HttpResponseMessage = httpResponse;

                                // Both the OK/Failed text and Success come from the clone's
                                // IsValidResponse, read after the response is stored on it.
                                test.Response = test.IsValidResponse ? "OK" : "Failed";

                                test.ResponseTimeInMilliseconds = stopWatch.ElapsedMilliseconds;

                                test.Success = test.IsValidResponse;

                                test.Content = content;

                                test.IsTestRunning = false;


                            });

                            return test;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || (ex is TaskCanceledException && !cancellationToken.IsCancellationRequested))
            {
                try
                {
                    IPAddress[] ipAddrList = (await Dns.GetHostEntryAsync(test.Domain)).AddressList;

                    Console.WriteLine("\nIP Address list :");
                    for (int i = 0; i < ipAddrList.Length; i++)
                    {
                        test.IPAddresses += $"{ipAddrList[i]},";
                        Console.WriteLine(ipAddrList[i]);
                    }

                    if (ipAddrList.Length == 1)
                        if (ipAddrList[0].ToString() == "127.0.0.1")
                        {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                test.Response = "DNS Blocking";
                                test.ResponseTimeInMilliseconds = stopWatch.ElapsedMilliseconds;
                                test.Success = false;
                                test.IsBlockedByDNSIssue = true;
                                test.IsTestRunning = false;
                            });

                            return test;
                        }

                }
                catch (System.Net.Sockets.SocketException socketException)
                {
                    // Any other socket error falls through to Firewall Blocking.
                    if (socketException.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound)
                    {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            test.Response = "DNS Failure";
                            test.ResponseTimeInMilliseconds = stopWatch.ElapsedMilliseconds;
                            test.Success = false;
                            test.IsBlockedByDNSIssue = true;
                            test.IsTestRunning = false;
                        });

                        return test;
                    }

                }


                // Reached when the lookup succeeds with any other result, or fails with a socket
                // error other than HostNotFound.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    test.Response = "Firewall Blocking";
                    test.ResponseTimeInMilliseconds = stopWatch.ElapsedMilliseconds;
                    test.Success = false;

                    test.IsBlockedByFirewall = true;
                    test.IsTestRunning = false;
                });

                return test;
            }
        }

        /// <summary>
        /// Writes a block for a failed run only; HttpResponseMessage is null for the DNS and
        /// firewall outcomes, so the status, reason and headers lines then end empty.
        /// </summary>
        private void LogTestResult(Test test)
        {

            if (test.Success == false)
            {
                TesterLog.WriteToLog("Test Failed!");
                TesterLog.WriteToLog("Test:" + test.Description);

                TesterLog.WriteToLog("URL:" + test.URL);
                TesterLog.WriteToLog("Domain:" + test.Domain);
                TesterLog.WriteToLog("IP(s):" + test.IPAddresses);
                TesterLog.WriteToLog("Response:" + test.Response);
                TesterLog.WriteToLog("DateTime:" + test.TestDateTime);
                TesterLog.WriteToLog("HTTP Response:");
                TesterLog.WriteToLog("\tStatus Code:" + test.HttpResponseMessage?.StatusCode);
                TesterLog.WriteToLog("\tReason:" + test.HttpResponseMessage?.ReasonPhrase);
                TesterLog.WriteToLog("\tHeaders:" + test.HttpResponseMessage?.Headers);
                TesterLog.WriteToLog(TesterLog.SessionSeparator);
            }

        }
        /// <summary>
        /// Stops the clock and clears the results and the counts; the Tick handler is
        /// removed so the old timer cannot update the stats.
        /// </summary>
        private void Reset()
        {

            // Both null checks let Reset run when nothing was started, as in the constructor.
            if (_Timer != null)
            {
                _Timer.Stop();
                _Timer.Tick -= this.Timer_Tick;
                _Timer = null;
            }

            if (_Stopwatch != null)
            {
                _Stopwatch.Stop();
                _Stopwatch = null;
            }


            Time = TimeSpan.Zero;
            // A new collection is assigned, and Set raises the change so the view binds to the
            // empty one.
            TestResults = new ObservableCollection<Test>();

            TestsPassed = 0;
            TestsFailed = 0;
            TestsExecuted = 0;

            ToastHelper.ClearToasts();
        }

        /// <summary>
        /// Builds the eleven templates and adds them in a fixed order, which sets the row order in
        /// each round and in the firewall table; it also replaces TestResults and Tests.
        /// </summary>
        private void SetupTests()
        {

            Test eventServicetest = new Test()
            {
                URL = "http://events.example/EventSystemService.svc",
                Description = "Application Events",
                Domain = "events.example"
            };


            Test gemAsset = new Test()
            {
                URL = "https://assets-bucket.example/software/matrixgold/Test/Test.jpg",
                Description = "Vallevel AWS",
                Domain = "assets-bucket.example"
            };

            Test packageTest = new Test()
            {
                URL = "https://packages-api.example/prod",
                Description = "Packages",
                Domain = "packages-api.example"
            };

            Test gemsServicetest = new Test()
            {
                URL = "https://params-service.example/v3/get/paramStore",
                Description = "GEMS",
                Domain = "params-service.example"
            };



            Test gemsgraphql = new Test()
            {
                URL = "https://gateway.example/.well-known/apollo/server-health",
                Description = "GEMS 2",
                Domain = "gateway.example"
            };

            Test counterSketchBiz = new Test()
            {
                URL = "https://sketch-site.example",
                Description = "CS Biz",
                Domain = "sketch-site.example"
            };

            Test counterSketchAzure = new Test()
            {
                URL = "https://sketch-app.example",
                Description = "CS Azure",
                Domain = "sketch-app.example"
            };

            // The only template that sets Is404ValidResponse; the others leave it unset.
            Test counterSketchStreaming = new Test()
            {
                URL = "https://appstream.example",
                Description = "CS Streaming",
                Domain = "appstream.example",
                Is404ValidResponse = true
            };



            Test ecommerceTest = new Test()
            {
                URL = "https://www.shop.example",
                Description = "Belronix",
                Domain = "www.shop.example",
                
            };

            Test ecommerceAssetTest = new Test()
            {
                URL = "https://static-assets.example/web/static/i/logo-desktop.svg",
                Description = "Belronix Assets",
                Domain = "static-assets.example"
            };

            Test ecommerceApiTest = new Test()
            {
                URL = "https://api.shop.example/v2/available",
                Description = "Belronix API",
                Domain = "api.shop.example"

            };

            TestResults = new ObservableCollection<Test>();
            Tests = new List<Test>();

            Tests.Add(eventServicetest);

            Tests.Add(gemAsset);
            Tests.Add(gemsServicetest);
            Tests.Add(gemsgraphql);
            Tests.Add(packageTest);
            Tests.Add(counterSketchBiz);
            Tests.Add(counterSketchAzure);

            Tests.Add(ecommerceTest);
            Tests.Add(ecommerceAssetTest);
            Tests.Add(ecommerceApiTest);

            Tests.Add(counterSketchStreaming );
        }

        private void ViewFirewallRules()
        {
            // GetTempFileName creates an empty .tmp file; the report goes to a second file with
            // .txt appended, which Process.Start opens with the program set for .txt files.
            string path = System.IO.Path.GetTempFileName() + ".txt";
            System.IO.File.WriteAllText(path, GatherFirewallRules());

            Process.Start(path);
        }

        private void ViewResults()
        {
            string path = System.IO.Path.GetTempFileName() + ".txt";
            System.IO.File.WriteAllText(path, GatherResults());

            Process.Start(path);

        }
        /// <summary>
        /// async void, so it returns to the caller at the first await, and an exception other than
        /// TaskCanceledException goes to the dispatcher and from there to App's unhandled-exception
        /// handler.
        /// </summary>
        private async void StartTests(bool runOnlyOnce)
        {
            IsBusy = true;

            // A new timer and stopwatch per start; they refresh Time and the counts once a second
            // until StopTests runs or a single round ends.
            _Timer = new System.Windows.Threading.DispatcherTimer();
            _Timer.Interval = TimeSpan.FromSeconds(1d);
            _Timer.Tick += this.Timer_Tick;
            _Timer.Start();

            _Stopwatch = new Stopwatch();
            _Stopwatch.Start();

            // A fresh source per start, since a cancelled one cannot be reset. This run keeps its
            // own, so a later start cannot revive it once StopTests has cancelled it.
            CancellationTokenSource tokenSource = _tokenSource = new CancellationTokenSource();

            // Each pass is one round; the check also ends a run stopped during the pause, since
            // Task.Delay below does not watch the token.
            while (!tokenSource.IsCancellationRequested)
            {
                try
                {
                    List<Task<Test>> tasks = new List<Task<Test>>();

                    Tests.ForEach(t =>
                    {
                        // Each round runs fresh clones, so earlier rounds stay in TestResults:
                        // after three rounds of the eleven templates it holds 33 entries.
                        Test testToRun = t.Clone();

                        TestResults.Add(testToRun);

                        // The requests start together; ExecuteTestAsync runs synchronously up to
                        // its first await, so each clone is marked running before the next one
                        // starts.
                        Task<Test> testTask = ExecuteTestAsync(_tokenSource.Token, testToRun);
                        tasks.Add(testTask);
                    });

                    // Each failure of the round is logged once, when all of its tests have ended.
                    Array.ForEach(await Task.WhenAll(tasks), LogTestResult);
                }

                catch (TaskCanceledException)
                {
                   
                }

                // A stopped run ends here: StopTests has already torn down the timer and stopwatch
                // and cleared IsBusy.
                if (tokenSource.IsCancellationRequested)
                    break;

                // For a single round the clock stops and the stats are refreshed once more, since
                // the timer will not tick again.
                if (runOnlyOnce)
                {
                    _Timer.Stop();
                    _Stopwatch.Stop();

                    UpdateStats();

                    IsBusy = false;
                    break;
                }

                // Rounds repeat after 5 seconds in rapid mode, otherwise after 60.
                if (IsRapidTesting)
                    await Task.Delay(TimeSpan.FromSeconds(5));
                else
                await Task.Delay(TimeSpan.FromSeconds(60));
            }


        }

        /// <summary>
        /// Stops the clock and cancels the current run; unlike Reset it keeps the results and
        /// counts, so they can still be copied or viewed.
        /// </summary>
        private void StopTests()
        {
            if (_Timer != null)
            {
                _Timer.Stop();
                _Timer.Tick -= this.Timer_Tick;
                _Timer = null;
            }

            if (_Stopwatch != null)
            {
                _Stopwatch.Stop();
                _Stopwatch = null;
            }

            // Cancels the requests still in flight; StartTests leaves its loop once the round or
            // the pause ends.
            _tokenSource.Cancel();

            IsBusy = false;

            ToastHelper.ShowInformation("Testing Stopped.");
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
          UpdateStats();
    
        }

        /// <summary>
        /// Counts come from all of TestResults: executed includes clones still running, passed
        /// needs Success true, and failed leaves out running ones. Needs _Stopwatch set, which
        /// holds while the timer ticks.
        /// </summary>
        private void UpdateStats()
        {
            Time = _Stopwatch.Elapsed;

            TestsPassed = TestResults.Count(d => d.Success == true);
            TestsFailed = TestResults.Count(d => d.Success == false && !d.IsTestRunning);
            TestsExecuted = TestResults.Count();
        }

        #endregion

    }

}
