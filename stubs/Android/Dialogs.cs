// The phone's stand-in: what the app asks the user over its page (alerts, action sheets, prompts, permissions, fingerprint, the sign-in browser), waiting for `answer`.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NorveNex.Phone
{
    /// <summary>A question on the screen: its line as printed, and what each answer does (false: not an answer it takes).</summary>
    sealed class Question
    {
        public string Line;
        public Func<string, bool> Answer;
    }

    sealed class Dialogs
    {
        readonly List<Question> pending = new List<Question>();
        readonly Action<string> print;
        readonly Action<Action> onUi;

        public Dialogs(Action<string> print, Action<Action> onUi)
        {
            this.print = print;
            this.onUi = onUi;
        }

        public IReadOnlyList<string> Waiting
        {
            get { lock (pending) return pending.Select(q => q.Line).ToList(); }
        }

        /// <summary>Shows a question (printed at once) until an answer that it takes.</summary>
        public Question Ask(string line, Func<string, bool> answer)
        {
            var question = new Question { Line = line, Answer = answer };
            lock (pending)
                pending.Add(question);
            print(line);
            return question;
        }

        void Drop(Question question)
        {
            lock (pending)
                pending.Remove(question);
        }

        /// <summary>Answers the oldest question; the answer runs on the UI thread. Null when done, else why not.</summary>
        public string Answer(string choice)
        {
            Question question;
            lock (pending)
                question = pending.FirstOrDefault();
            if (question == null)
                return "nothing to answer";
            bool taken = false;
            onUi(() => taken = question.Answer(choice.Trim()));
            if (!taken)
                return $"\"{choice}\" does not answer {question.Line}";
            Drop(question);
            return null;
        }

        /// <summary>The option named by its text (any case) or by its number from 1; -1 when none.</summary>
        static int Pick(string choice, IList<string> options)
        {
            for (int i = 0; i < options.Count; i++)
                if (string.Equals(options[i], choice, StringComparison.OrdinalIgnoreCase))
                    return i;
            return int.TryParse(choice, out var n) && n >= 1 && n <= options.Count ? n - 1 : -1;
        }

        static string Buttons(IEnumerable<string> options) => string.Concat(options.Where(o => o != null).Select(o => $" [{o}]"));

        static string Heading(string title, string message) =>
            string.Join(": ", new[] { title, message }.Where(s => !string.IsNullOrEmpty(s)));

        /// <summary>Only the last phone started in this process hears the app's dialogs.</summary>
        static Dialogs installed;

        public void Install(bool fingerprint)
        {
            if (installed != null)
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(installed, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(installed, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<Page, PromptArguments>(installed, Page.PromptSignalName);
            }
            installed = this;
            // On a real device the platform answers this signal with a native dialog. Here the
            // alert waits for a typed answer instead. An alert with neither button accepts any
            // answer and returns false.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                var options = new[] { args.Accept, args.Cancel }.Where(o => o != null).ToList();
                Ask($"[alert] {Heading(args.Title, args.Message)}{Buttons(options)}", choice =>
                {
                    int i = Pick(choice, options);
                    if (i < 0 && options.Count > 0)
                        return false;
                    args.SetResult(i >= 0 && options[i] == args.Accept && args.Accept != null);
                    return true;
                });
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                var options = new[] { args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Cancel }).Where(o => o != null).ToList();
                Ask($"[sheet] {args.Title}{Buttons(options)}", choice =>
                {
                    int i = Pick(choice, options);
                    if (i < 0)
                        return false;
                    args.SetResult(options[i]);
                    return true;
                });
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) =>
            {
                var hint = string.Join(", ", new[] { args.Placeholder == null ? null : $"placeholder \"{args.Placeholder}\"", string.IsNullOrEmpty(args.InitialValue) ? null : $"text \"{args.InitialValue}\"" }.Where(h => h != null));
                Ask($"[prompt] {Heading(args.Title, args.Message)}{(hint.Length > 0 ? $" ({hint})" : "")}{Buttons(new[] { args.Accept, args.Cancel })}", choice =>
                {
                    // Any answer except the cancel label becomes the prompt's result, the accept
                    // label included. In Xamarin.Forms, accepting returns the field's text and
                    // cancelling returns null.
                    args.SetResult(string.Equals(choice, args.Cancel, StringComparison.OrdinalIgnoreCase) ? null : choice);
                    return true;
                });
            });

            // Plugin.Permissions asks through the system dialog. Here a request waits for a typed
            // allow or deny, and only Granted or Denied come back.
            PermissionsImplementation.Current.RequestHandler = permission =>
            {
                var done = new TaskCompletionSource<PermissionStatus>();
                Ask($"[permission] {permission}? [allow] [deny]", choice =>
                {
                    int i = Pick(choice, new[] { "allow", "deny" });
                    if (i >= 0)
                        done.SetResult(i == 0 ? PermissionStatus.Granted : PermissionStatus.Denied);
                    return i >= 0;
                });
                return done.Task;
            };
            // The app's page of the system settings, as Android opens it (shown as a started activity).
            PermissionsImplementation.Current.SettingsHandler = () =>
            {
                var context = Android.App.Application.Context;
                context.StartActivity(new Android.Content.Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + context.PackageName)));
                return true;
            };

            // The sensor reports itself available only because it is set so here. A yes, no or
            // cancel answer stands in for the scan, and cancelling the token drops the question
            // and returns Canceled.
            if (fingerprint && CrossFingerprint.Current is FingerprintImplementation sensor)
            {
                sensor.Availability = FingerprintAvailability.Available;
                sensor.Type = AuthenticationType.Fingerprint;
                sensor.Prompt = (config, cancel) =>
                {
                    var done = new TaskCompletionSource<FingerprintAuthenticationResult>();
                    var statuses = new[] { FingerprintAuthenticationResultStatus.Succeeded, FingerprintAuthenticationResultStatus.Failed, FingerprintAuthenticationResultStatus.Canceled };
                    var question = Ask($"[fingerprint] {Heading(config.Title, config.Reason)} [yes] [no] [cancel]", choice =>
                    {
                        int i = Pick(choice, new[] { "yes", "no", "cancel" });
                        if (i >= 0)
                            done.TrySetResult(new FingerprintAuthenticationResult { Status = statuses[i] });
                        return i >= 0;
                    });
                    cancel.Register(() =>
                    {
                        Drop(question);
                        done.TrySetResult(new FingerprintAuthenticationResult { Status = FingerprintAuthenticationResultStatus.Canceled });
                    });
                    return done.Task;
                };
            }

            // Sign-in goes through the Browser below, which loads pages over plain HTTP and runs
            // no scripts. Xamarin.Essentials WebAuthenticator opens a system browser instead.
            DeviceScreen.Authenticate = (url, callback) => new Browser(this, callback).Open(url);
        }

        /// <summary>
        /// The sign-in browser: loads the page, shows its text and form fields, and on `answer name=value ...` submits the
        /// form, following redirects until one reaches the app's callback address. `answer cancel` closes it.
        /// </summary>
        sealed class Browser
        {
            static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
            readonly Dialogs dialogs;
            readonly Uri callback;
            readonly TaskCompletionSource<WebAuthenticatorResult> done = new TaskCompletionSource<WebAuthenticatorResult>(TaskCreationOptions.RunContinuationsAsynchronously);

            public Browser(Dialogs dialogs, Uri callback)
            {
                this.dialogs = dialogs;
                this.callback = callback;
            }

            public Task<WebAuthenticatorResult> Open(Uri url)
            {
                _ = Load(url, null);
                return done.Task;
            }

            async Task Load(Uri url, HttpContent form)
            {
                try
                {
                    for (int hops = 0; hops < 10; hops++)
                    {
                        if (string.Equals(url.Scheme, callback.Scheme, StringComparison.OrdinalIgnoreCase) && string.Equals(url.Host, callback.Host, StringComparison.OrdinalIgnoreCase))
                        {
                            dialogs.print("[browser] back to the app: " + url);
                            done.TrySetResult(new WebAuthenticatorResult(url));
                            return;
                        }
                        var response = await http.SendAsync(new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url) { Content = form }).ConfigureAwait(false);
                        if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
                        {
                            url = new Uri(url, response.Headers.Location);
                            form = null;
                            continue;
                        }
                        Show(url, await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                        return;
                    }
                    throw new HttpRequestException("too many redirects");
                }
                catch (Exception e)
                {
                    dialogs.Ask($"[web] {url}: {e.Message} [cancel]", choice => Close(choice));
                }
            }

            bool Close(string choice)
            {
                if (!string.Equals(choice, "cancel", StringComparison.OrdinalIgnoreCase))
                    return false;
                done.TrySetException(new TaskCanceledException());
                return true;
            }

            static Dictionary<string, string> Attributes(string tag) =>
                Regex.Matches(tag, @"([\w-]+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))").Cast<Match>()
                    .GroupBy(m => m.Groups[1].Value.ToLowerInvariant())
                    .ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Value + g.First().Groups[3].Value + g.First().Groups[4].Value));

            void Show(Uri url, string html)
            {
                var title = Screen.StripHtml(Regex.Match(html, @"<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value);
                var body = Screen.StripHtml(Regex.Match(html, @"<body[^>]*>(.*)</body>", RegexOptions.IgnoreCase | RegexOptions.Singleline).Groups[1].Value);
                var formTag = Regex.Match(html, @"<form\b[^>]*>", RegexOptions.IgnoreCase);
                var fields = Regex.Matches(html, @"<input\b[^>]*>", RegexOptions.IgnoreCase).Cast<Match>().Select(m => Attributes(m.Value))
                    .Where(a => a.ContainsKey("name")).ToList();
                var visible = fields.Where(f => !new[] { "hidden", "submit" }.Contains(f.TryGetValue("type", out var t) ? t.ToLowerInvariant() : "text")).Select(f => f["name"]).ToList();
                if (body.Length > 200)
                    body = body.Substring(0, 200) + "...";
                dialogs.Ask($"[web] {url.GetLeftPart(UriPartial.Path)} \"{title}\": {body}" + (formTag.Success ? $" (form: {string.Join(" ", visible.Select(v => v + "="))})" : "") + " [cancel]", choice =>
                {
                    if (Close(choice))
                        return true;
                    if (Uri.TryCreate(choice, UriKind.Absolute, out var go))
                    {
                        _ = Load(go, null);
                        return true;
                    }
                    if (!formTag.Success)
                        return false;
                    var values = fields.ToDictionary(f => f["name"], f => f.TryGetValue("value", out var v) ? v : "");
                    foreach (Match pair in Regex.Matches(choice, @"([^\s=]+)=(?:""([^""]*)""|(\S*))"))
                        values[pair.Groups[1].Value] = pair.Groups[2].Success && pair.Groups[2].Length > 0 ? pair.Groups[2].Value : pair.Groups[3].Value;
                    var action = Attributes(formTag.Value).TryGetValue("action", out var a) && a.Length > 0 ? new Uri(url, a) : url;
                    _ = Load(action, new FormUrlEncodedContent(values));
                    return true;
                });
            }
        }
    }
}
