/*
 * Hosts a membership portal in a WebView and switches between a loading view, an offline message
 * and the page as network access changes. The constructor subscribes to connectivity changes, and
 * each change reruns CheckConnection, which sets isConnected and either reloads the WebView or
 * shows the offline message. As pages load, the Navigating and Navigated handlers copy query
 * values from activation and profile URLs into Preferences. When the activation or login page
 * opens without those values, they reload it with the stored ones appended. Some links go to the
 * system launcher instead, and the back button walks WebView history except on the three portal
 * pages.
 */
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NORVATEC
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Screen states passed to SetConnection; CONNECTED changes no visibility.
        /// </summary>
        private enum CONNECTION
        {
            LOADING, FINISHED_LOADING,
            CONNECTED, NOT_CONNECTED
        }



        /// <summary>
        /// Last URL seen by the Navigating handler and read by the back button; it starts empty, so
        /// every Contains check against it is false until the first navigation.
        /// </summary>
        private string currentUrl = "";
        /// <summary>
        /// Gates the Navigated handler and the in-page spinner; it is set only by CheckConnection.
        /// </summary>
        private bool isConnected;
        private string mobileactivationpage = "portal-host.example/membership/mobile-activation-page.php";
        private string loginpage = "portal-host.example/membership/index.php";
        private string profilepage = "portal-host.example/membership/profile.php";



        public MainPage()
        {
            InitializeComponent();
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            // Runs after the subscription, so the first state is set even if connectivity never
            // changes.
            CheckConnection();
        }
 


        private void SetConnection(CONNECTION connection)
        {
            switch (connection)
            {
                case CONNECTION.LOADING:
                    WebViewNorvatec.IsVisible = false;
                    LabelMessage.IsVisible = false;
                    LabelMessage2.IsVisible = false;
                    ImageLogo.IsVisible = true;
                    ActivityLoading.IsVisible = true;
                    break;
                case CONNECTION.FINISHED_LOADING:
                    ImageLogo.IsVisible = false;
                    LabelMessage.IsVisible = false;
                    LabelMessage2.IsVisible = false;
                    ActivityLoading.IsVisible = false;
                    WebViewNorvatec.IsVisible = true;
                    break;
                // The loading logo and spinner stay up until the Navigated handler reports
                // FINISHED_LOADING.
                case CONNECTION.CONNECTED:
                    break;
                case CONNECTION.NOT_CONNECTED:
                    WebViewNorvatec.IsVisible = false;
                    ActivityLoading.IsVisible = false;
                    ImageLogo.IsVisible = true;
                    LabelMessage.IsVisible = true;
                    LabelMessage2.IsVisible = true;
                    break;
            }
        }



        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            CheckConnection();
        }



        private async void CheckConnection()
        {
            SetConnection(CONNECTION.LOADING);

            // Only full internet access counts; local or constrained access shows the offline
            // message.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                WebViewNorvatec.Reload();
                isConnected = true;
                SetConnection(CONNECTION.CONNECTED);
            }
            else
            {
                isConnected = false;
                SetConnection(CONNECTION.NOT_CONNECTED);
            }
        }



        private void WebViewNorvatec_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // While offline, finished navigations change nothing.
            if (isConnected)
            {
                string url = e.Url;

                //Check if the current page is activation page
                if (url.Contains(mobileactivationpage) && !url.Contains("prcnum=")
                    && !url.Contains("birthday=") && !url.Contains("code="))
                {
                    // The activation page opened bare is reloaded with stored values, which are
                    // empty strings if none were saved. The new URL carries all three keys, so its
                    // own Navigated event takes the storing branch below instead of this one.
                    string prcnum = Preferences.Get("prcnum", "");
                    string birthday = Preferences.Get("birthday", "");
                    string code = Preferences.Get("code", "");
                    WebViewNorvatec.Source = "https://" + mobileactivationpage + "?prcnum=" + prcnum
                        + "&birthday=" + birthday
                        + "&code=" + code;
                    SetConnection(CONNECTION.LOADING);
                }

                //Check if the current page is login page
                else if (url.Contains(loginpage) && !url.Contains("a=")
                    && !url.Contains("b=") && !url.Contains("c=") && !url.Contains("logout=1"))
                {
                    // Same pattern for the login page, with c=app-login added. The a=, b= and c=
                    // markers in the rebuilt URL keep the next load out of this branch.
                    string prcnum = Preferences.Get("prcnum", "");
                    string memkey = Preferences.Get("memkey", "");
                    string memid = Preferences.Get("memid", "");
                    WebViewNorvatec.Source = "https://" + loginpage + "?a=" + memkey
                        + "&b=" + memid + "&c=app-login&prcnum=" + prcnum;
                    SetConnection(CONNECTION.LOADING);
                }

                else if (url.Contains(mobileactivationpage) && url.Contains("prcnum=")
                    && url.Contains("birthday=") && url.Contains("code="))
                {
                    // Each value runs from its key to one character before the next key. For
                    // "x?prcnum=12&birthday=34&code=56", prcnumPos=9, birthdayPos=21 and
                    // codePos=29, so the lengths are 21-9-1-9=2 ("12") and 29-5-1-21=2 ("34"), and
                    // code is the remaining "56". This relies on the order prcnum, birthday, code,
                    // each separated by one character.
                    int prcnumPos = url.IndexOf("prcnum=") + 7;
                    int birthdayPos = url.IndexOf("birthday=") + 9;
                    int codePos = url.IndexOf("code=") + 5;
                    string prcnum = url.Substring(prcnumPos, birthdayPos - 9 - 1 - prcnumPos);
                    string birthday = url.Substring(birthdayPos, codePos - 5 - 1 - birthdayPos);
                    string code = url.Substring(codePos);

                    Preferences.Set("prcnum", prcnum);
                    Preferences.Set("birthday", birthday);
                    Preferences.Set("code", code);

                    SetConnection(CONNECTION.FINISHED_LOADING);
                }

                else if (url.Contains(profilepage) && url.Contains("a=") && url.Contains("b="))
                {
                    // Same slicing as the activation branch: memkey lies between "a=" and the
                    // character before "b=", and memid is everything after "b=".
                    int memkeyPos = url.IndexOf("a=") + 2;
                    int memidPos = url.IndexOf("b=") + 2;
                    string memkey = url.Substring(memkeyPos, memidPos - 2 - 1 - memkeyPos);
                    string memid = url.Substring(memidPos);

                    Preferences.Set("memkey", memkey);
                    Preferences.Set("memid", memid);

                    SetConnection(CONNECTION.FINISHED_LOADING);
                }

                else if (url.Contains(loginpage) && url.Contains("logout=1"))
                {
                    // Clears the member values, so later login-page loads append empty a and b.
                    Preferences.Set("memkey", "");
                    Preferences.Set("memid", "");

                    SetConnection(CONNECTION.FINISHED_LOADING);
                }

                else
                {
                    SetConnection(CONNECTION.FINISHED_LOADING);
                }
            }
        }



        private void WebViewNorvatec_Navigating(object sender, WebNavigatingEventArgs e)
        {
            string url = e.Url;
            // Recorded for every navigation, including ones cancelled below.
            currentUrl = url;

            //Check if the navigating page is activation page
            if (url.Contains(mobileactivationpage) && url.Contains("prcnum=") && url.Contains("birthday=") && url.Contains("code="))
            {
                // Saves activation values as soon as such a URL is requested, before the page
                // finishes loading.
                int prcnumPos = url.IndexOf("prcnum=") + 7;
                int birthdayPos = url.IndexOf("birthday=") + 9;
                int codePos = url.IndexOf("code=") + 5;
                string prcnum = url.Substring(prcnumPos, birthdayPos - 9 - 1 - prcnumPos);
                string birthday = url.Substring(birthdayPos, codePos - 5 - 1 - birthdayPos);
                string code = url.Substring(codePos);

                Preferences.Set("prcnum", prcnum);
                Preferences.Set("birthday", birthday);
                Preferences.Set("code", code);
            }

            // Shows the spinner over an already visible page; FINISHED_LOADING in the Navigated
            // handler hides it again.
            if (isConnected && WebViewNorvatec.IsVisible)
            {
                ActivityLoading.IsVisible = true;
            }

            if (url.Contains("mailto:") || url.Contains("tel:") || url.Contains("society-site.example")
                || url.Contains("facebook.com") || url.Contains("twitter.com")
                || url.Contains("instagram.com") || url.Contains("lemodeCertificate.php")
                || url.Contains("conventionCertificate.php") || url.Contains("eventCertificate.php"))
            {
                // The WebView navigation is cancelled and the URL is opened by the system.
                // FINISHED_LOADING hides the spinner shown above, because no Navigated event will
                // arrive.
                SetConnection(CONNECTION.FINISHED_LOADING);
                e.Cancel = true;
                Launcher.OpenAsync(url);
            }
        }



        protected override bool OnBackButtonPressed()
        {
            // On the login, activation or profile page, the back press is passed to the base page
            // instead of stepping back through WebView history.
            if (WebViewNorvatec.CanGoBack && !currentUrl.Contains(loginpage) && !currentUrl.Contains(mobileactivationpage)
                && !currentUrl.Contains(profilepage))
            {
                WebViewNorvatec.GoBack();
                return true;
            }

            // Returns the page's default back-button handling.
            return base.OnBackButtonPressed();
        }
    }
}
