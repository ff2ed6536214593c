/*
 * Runs the account panel and the indicator settings panel of the main page. On the account side,
 * the login is read from Preferences and packed into a Base64 query with a checksum. That query is
 * sent by GET to the auth URL, and the reply is parsed into shared fields (auth_subscription,
 * Balance, authExpirationDate, LastConnection), which RefreshWindow then draws, so Authorisation
 * must run before RefreshWindow. The same query also opens account pages in the browser. On the
 * indicator side, each On/Off handler moves a highlight marker and sets a settings field. It
 * raises a restart flag only when sender is non-null, so ReInitIndicatorButtons can replay the
 * stored state with null senders and raise no restarts.
 */
using LukeMauiFilePicker;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;

namespace TorraVia
{
    public partial class MainPage : ContentPage
    {
        #region I N I T    F Y L E D 
        /// <summary>
        /// Queries the server first so the view-mode screen drawn next shows a fresh
        /// auth_subscription rather than the previous value.
        /// </summary>
        public void Authorizer()
        {
            Authorisation();
            Authorizer_Screen();
        }
        /// <summary>
        /// Puts the account panel into read-only view mode: labels are shown, inputs are hidden,
        /// and the buttons are relabeled and rewired; it ends by redrawing the status rows.
        /// </summary>
        public void Authorizer_Screen()
        {
            // A saved login gets a masked password; the real password is never put into a label.
            if (EvraLor_Login != "")
            {
                Auth_Username.Text = EvraLor_Login;
                Auth_Password.Text = "********";
            }
            else
            {
                Auth_Username.Text = "";
                Auth_Password.Text = "";
            }
            AuthLeftButton.Text = "Change";
            AuthRightButton.Text = "Refresh";
            // Each -= / += pair leaves exactly one handler on the button whatever mode it was in
            // before, because removing a handler that is not attached does nothing in C# events.
            AuthLeftButton.Clicked -= AuthLeftButton_is_Cancel_MouseUp;
            AuthLeftButton.Clicked += AuthLeftButton_is_Change_Account_MouseUp;
            AuthRightButton.Clicked -= AuthRightButton_is_Save_MouseUp;
            AuthRightButton.Clicked += AuthRightButton_is_Refresh_MouseUp;
            Input_Username.IsVisible = false;
            Input_Password.IsVisible = false;
            Auth_Username.IsVisible = true;
            Auth_Password.IsVisible = true;
            RefreshWindow();
        }
        /// <summary>
        /// Maps the numeric auth_subscription code to status texts and colours. For example, code 3
        /// first gets "Standard (outer auth)" in green with access On, then the later block
        /// overrides the status to "Login Incorrect" and clears the expiry date. Codes not handled
        /// (such as 0, or a value never set) leave both strings empty, so those rows are not
        /// touched. Rows are only ever made visible here, never hidden again.
        /// </summary>
        public void RefreshWindow()
        {
            string Authorization = "";  
            string AuthSubscription = "";
            Color colorAccess = Colors.Red;

            // Codes 1 and 3 share the Standard label, and codes 2 and 4 share Premium; 3 and 4 add
            // the outer-auth suffix.
            if (auth_subscription==1 || auth_subscription == 3)
            {
                Authorization = "Successful";
                AuthSubscription = "Standard"+ (auth_subscription == 3 ? " (outer auth)" : "");
                colorAccess = Colors.Green;
                AccessOnOff = "On";
            }
            if (auth_subscription == 2 || auth_subscription == 4)
            {
                Authorization = "Successful";
                AuthSubscription = "Premium" + (auth_subscription == 4 ? " (outer auth)" : "");
                colorAccess = Colors.Green;
                AccessOnOff = "On";
            }
            // Must come after the two blocks above so the status text for 3 and 4 overrides
            // "Successful" while the subscription text set above stays.
            if (auth_subscription == 3 || auth_subscription == 4)
            {
                Authorization = "Login Incorrect";
                authExpirationDate = DateTime.MinValue;
            }
            if (auth_subscription == 5)
            {
                Authorization = "Login Incorrect";
                AuthSubscription = "Not Found";
                AccessOnOff = "Off";
                authExpirationDate = DateTime.MinValue;
            }
            // Code 6 leaves colorAccess at its initial Red, so "NO SUBSCRIPTION" is drawn red even
            // though the status is "Successful".
            if (auth_subscription == 6)
            {
                Authorization = "Successful";
                AuthSubscription = "NO SUBSCRIPTION";
                AccessOnOff = "Off";
                authExpirationDate = DateTime.MinValue;
            }
            // Sets only the string field; the expiry row below is driven by authExpirationDate,
            // which was already cleared for these codes.
            if (auth_subscription == 3 || auth_subscription == 4)
            {
                authExpiration = "not available";
            }
            // LastConnection stays DateTime.MinValue until a request gets a success status, so the
            // row appears only after the first good reply.
            if (LastConnection != DateTime.MinValue)
            {
                LastConnectionValue.Text = LastConnection.ToString("dd.MM.yyyy HH:mm:ss");
                LastConnectionLabel.IsVisible = true;
                LastConnectionLabelSep.IsVisible = true;
            }

            if (Authorization != "")
            {
                AuthorizationValue.Text = Authorization;
                AuthorizationValue.TextColor = Authorization=="Successful"?Colors.Green:Colors.Red;
                AuthorizationLabel.IsVisible = true;
                AuthorizationLabelSep.IsVisible = true;
            }
            if (AuthSubscription != "")
            {
                AuthSubscriptionValue.Text = AuthSubscription;
                AuthSubscriptionValue.TextColor = colorAccess;
                AuthSubscriptionLabel.IsVisible = true;
                AuthSubscriptionLabelSep.IsVisible = true;
            }
            // ParseExact yields midnight of the expiry day, so from the first moment of that day
            // Now is already later and "(expired)" is shown. A date two days ahead satisfies Now+3
            // days > date and gets "(will expire soon)".
            if (authExpirationDate != DateTime.MinValue)
            {
                authExpirationValue.Text = authExpirationDate.ToString("dd.MM.yyyy");
                authExpirationLabel.IsVisible = true;
                authExpirationLabelSep.IsVisible = true;
                if (DateTime.Now > authExpirationDate)
                {
                    authExpirationValue.Text = authExpirationValue.Text + " (expired)";
                }
                else if (DateTime.Now.AddDays(3) > authExpirationDate)
                {
                    authExpirationValue.Text = authExpirationValue.Text + " (will expire soon)";
                }
            }
            // The "**.**" placeholder and an empty string keep whatever BalanceValue already
            // shows.
            if (Balance!="**.**" && Balance.Length > 0)
            {
                BalanceValue.Text = Balance;
            }
            if(AccessOnOff.Length > 0)
            {
                AccessValue.Text = AccessOnOff;
                AccessValue.TextColor = AccessOnOff=="On"?Colors.Green:Colors.Red;
            }
            // Any exception from ExpirationIcon is swallowed so the redraw never fails because of
            // the icon.
            try
            {
                ExpirationIcon(authExpirationDate);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// RefreshWindow reads the fields that Authorisation sets, so the returned reply string is
        /// not needed here.
        /// </summary>
        private void AuthRightButton_is_Refresh_MouseUp(object sender, EventArgs e)
        {
            string subscription = Authorisation();
            RefreshWindow();
        }

        /// <summary>
        /// Reloads credentials from Preferences on every call, so it always uses the last saved
        /// values. It then builds the plain query and a checksum over it, and returns the query
        /// Base64-encoded together with that checksum. EvraLor_PwdHash is the Base64 form held in
        /// Preferences, not the typed password.
        /// </summary>
        public string coded_login_and_password()
        {
            Get_LoginData_FromRegistry();

            string query_open = "account=0&src=WinAppEvraLor&dllver=5&login=" + EvraLor_Login
                                + "&guid=&dllhash=" + EvraLor_PwdHash;

            char[] ch = query_open.ToCharArray();
            int chk = 0;

            // Each char adds (code XOR 2) + 2; for "ab": 'a' 97^2=99, +2 gives 101; 'b' 98^2=96,
            // +2 gives 98; the total is 199.
            for (int i = 0; i < ch.Length; i++) { chk += ch[i] ^ 2; chk += 2; }

            // The checksum is taken over the plain query, while the query itself is sent as Base64
            // of its UTF-16 bytes.
            string href_open = "dll=2&c=" + chk.ToString() + "&query=" + Base64Encode(query_open);

            return href_open;
        }
        /// <summary>
        /// Sends the encoded query to the URL stored in Preferences under "AuthUrl", or the
        /// built-in default, and parses a reply shaped like "2/&lt;balance&gt;/&lt;dd.MM.yyyy&gt;".
        /// On a network error or a non-success status the reply stays "", Substring then throws and
        /// is caught, and auth_subscription keeps its previous value. Returns the raw reply text,
        /// which is empty on failure.
        /// </summary>
        public string Authorisation()
        {
            string href_open = coded_login_and_password();

            string HTTPAuthorize = Preferences.Get("AuthUrl", "https://portal.example/auth/mt.php?") + href_open;
            string GetResult_open = "";

            try
            {
                // .Result blocks the calling thread until the response arrives, so the UI waits
                // for the whole request.
                HttpResponseMessage response = Client.GetAsync(HTTPAuthorize).Result;
                if (response.IsSuccessStatusCode)
                {
                    HttpContent content = response.Content;
                    GetResult_open = content.ReadAsStringAsync().Result;
                    // Set only on a success status, so RefreshWindow's last-connection row means
                    // "last successful reply".
                    LastConnection = DateTime.Now;
                }
            }
            catch (Exception) { }

            try
            {
                // Only the first character is read, so "1/…" gives 1. A non-digit makes Convert
                // throw, and the catch leaves the previous code in place.
                auth_subscription = Convert.ToInt32(GetResult_open.Substring(0, 1));
                // Only codes 1, 2 and 6 carry balance and date fields; for other codes Balance and
                // the date keep their earlier values until RefreshWindow clears the date.
                if ((auth_subscription == 1) || (auth_subscription == 2) || (auth_subscription == 6))
                {
                    try
                    {
                        string[] parts = GetResult_open.Split('/');
                        Balance = parts[1];
                        authExpiration = parts[2];
                        authExpirationDate = DateTime.ParseExact(authExpiration, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception) 
                    {
                        // If parts is too short or the date does not match dd.MM.yyyy, the date is
                        // reset, but Balance may already hold parts[1].
                        authExpirationDate = DateTime.MinValue;
                    }
                }
            }
            catch (Exception)
            { }
            return GetResult_open;
        }
        /// <summary>
        /// Saves the typed credentials to Preferences and returns to view mode without contacting
        /// the server. If either input is empty, the login stays cleared and nothing is written.
        /// The "********" mask keeps the current password. Both values are cut to SET_PRESSUP
        /// characters before saving.
        /// </summary>
        private void AuthRightButton_is_Save_MouseUp(object sender, EventArgs e)
        {
            string ua = Input_Username.Text;
            string up = Input_Password.Text;
            // Clearing first means an empty username or password always ends with no login, and
            // the view then shows blank fields.
            EvraLor_Login = "";
            if (ua != "" && up != "")
            {
                EvraLor_Login = ua;
                // The mask placed by the Change handler means "unchanged", so EvraLor_Pwd keeps
                // the value loaded earlier.
                if (up != "********")
                {
                    EvraLor_Pwd = up;
                }
            }
            // Substring(0, SET_PRESSUP) cuts the login so its length never exceeds that limit; the
            // password gets the same limit below.
            if (EvraLor_Login.Length > SET_PRESSUP)
            {
                EvraLor_Login = EvraLor_Login.Substring(0, SET_PRESSUP);
            }
            if (EvraLor_Pwd.Length > SET_PRESSUP)
            {
                EvraLor_Pwd = EvraLor_Pwd.Substring(0, SET_PRESSUP);
            }
            if (EvraLor_Login != "" && EvraLor_Pwd != "")
            {
                try
                {
                    // The password is stored as Base64 of its UTF-16 bytes;
                    // Get_LoginData_FromRegistry later loads this stored text into
                    // EvraLor_PwdHash.
                    Preferences.Set("Login", EvraLor_Login);
                    Preferences.Set("Password", Base64Encode(EvraLor_Pwd));
                }
                catch (Exception)
                {
                    DisplayAlert("Error", "Error writing settings. Use simple authorization by visiting https://account.example", "Ok");
                }
            }
            // Redraws with the old auth_subscription; the new credentials are used only on the
            // next Authorisation call, such as Refresh.
            Authorizer_Screen();
        }
        /// <summary>
        /// Switches to edit mode: inputs replace the labels, the password input gets the mask when
        /// a login exists, and the buttons become Cancel and Save.
        /// </summary>
        private void AuthLeftButton_is_Change_Account_MouseUp(object sender, EventArgs e)
        {
            Auth_Username.IsVisible = false;
            Auth_Password.IsVisible = false;
            Input_Username.IsVisible = true;
            Input_Password.IsVisible = true;
            Input_Username.Text = EvraLor_Login;
            if (EvraLor_Login != "")
            {
                Input_Password.Text = "********";
            }
            else
            {
                Input_Password.Text = "";
            }
            AuthLeftButton.Text = "Cancel";
            AuthLeftButton.Clicked -= AuthLeftButton_is_Change_Account_MouseUp;
            AuthLeftButton.Clicked += AuthLeftButton_is_Cancel_MouseUp;
            AuthRightButton.Text = "Save";
            AuthRightButton.Clicked -= AuthRightButton_is_Refresh_MouseUp;
            AuthRightButton.Clicked += AuthRightButton_is_Save_MouseUp;
        }
        /// <summary>
        /// Leaves edit mode without writing anything; unlike Authorizer_Screen it shows the mask
        /// even when the login is empty.
        /// </summary>
        private void AuthLeftButton_is_Cancel_MouseUp(object sender, EventArgs e)
        {
            Auth_Username.IsVisible = true;
            Auth_Password.IsVisible = true;
            Input_Username.IsVisible = false;
            Input_Password.IsVisible = false;
            Auth_Username.Text = EvraLor_Login;
            Auth_Password.Text = "********";
            AuthLeftButton.Text = "Change"; ;
            AuthLeftButton.Clicked -= AuthLeftButton_is_Cancel_MouseUp;
            AuthLeftButton.Clicked += AuthLeftButton_is_Change_Account_MouseUp;
            AuthRightButton.Text = "Refresh";
            AuthRightButton.Clicked -= AuthRightButton_is_Save_MouseUp;
            AuthRightButton.Clicked += AuthRightButton_is_Refresh_MouseUp;
        }
        /// <summary>
        /// Loads login and password from Preferences into the shared fields and cuts each at its
        /// first NUL character. When there is no NUL, IndexOf returns -1 and Remove(-1) throws;
        /// that exception is caught, so the string is kept whole. For example "abc\0x" becomes
        /// "abc", while "abc" stays "abc".
        /// </summary>
        public void Get_LoginData_FromRegistry()
        {
            try
            {
                string usr;
                string pws;

                usr = Preferences.Get("Login", "");
                pws = Preferences.Get("Password", "");

                // An empty stored login leaves EvraLor_Login as it was, rather than clearing it.
                if (usr != "")
                {
                    EvraLor_Login = usr;
                    try
                    {
                        // Trims the field's copy of the login, using the NUL position found in
                        // usr.
                        EvraLor_Login = EvraLor_Login.Remove(usr.IndexOf('\0'));
                    }
                    catch (Exception) { }
                }

                if (pws != "")
                {
                    try
                    {
                        pws = pws.Remove(pws.IndexOf('\0'));
                    }
                    catch (Exception) { }
                    // A stored value that starts with NUL becomes empty here and leaves both
                    // password fields unchanged.
                    if (pws.Length > 0)
                    {
                        EvraLor_PwdHash = pws;
                        // Base64Decode returns "" for text that is not valid Base64, so a damaged
                        // entry gives an empty password while the hash still holds the stored
                        // text.
                        EvraLor_Pwd = Base64Decode(pws);
                    }
                }
            }
            catch (Exception e)
            {
                // Resets login and password but not EvraLor_PwdHash, which keeps its earlier
                // value.
                EvraLor_Login = "";
                EvraLor_Pwd = "";
            }
        }
        /// <summary>
        /// Uses UTF-16 little-endian bytes, so "A" becomes bytes 41 00 and encodes as "QQA="; a
        /// null input throws inside the try and returns "".
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            try
            {
                var plainTextBytes = Encoding.Unicode.GetBytes(plainText);
                return Convert.ToBase64String(plainTextBytes);
            }
            catch (Exception) { return ""; }
        }
        /// <summary>
        /// Must use the same Unicode encoding as Base64Encode to round-trip; invalid Base64 or null
        /// returns "".
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            try
            {
                var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                return System.Text.Encoding.Unicode.GetString(base64EncodedBytes);
            }
            catch (Exception) { return ""; }
        }
        #endregion
        #region I N I T    F Y L E D   2
        /// <summary>
        /// Opens the funding page in the system browser with the same encoded credentials query as
        /// the auth request.
        /// </summary>
        private async void aButton_Clicked_2(object sender, EventArgs e)
        {
            string href_open = coded_login_and_password();

            Uri uri = new Uri("http://account.example/en/fund?" + href_open);
            await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
        /// <summary>
        /// Opens the contacts page; no credentials are attached.
        /// </summary>
        private async void aButton_Clicked_3(object sender, EventArgs e)
        {
            Uri uri = new Uri("https://account.example/contacts");
            await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
        /// <summary>
        /// Opens the account management page with the encoded credentials query appended.
        /// </summary>
        private async void aButton_Clicked(object sender, EventArgs e)
        {
            string href_open = coded_login_and_password();

            Uri uri = new Uri("https://account.example/en/manage?" + href_open);
            await Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
        }
        #endregion
        #region INDICATORS
        /// <summary>
        /// Opens the About section, then redraws every indicator control from the stored settings.
        /// </summary>
        public void Indicators()
        {
            AboutButton_Clicked(null, null);
            ReInitIndicatorButtons();
        }
        /// <summary>
        /// Replays every stored setting through its click handler with a null sender, so the
        /// markers move but no restart flag is raised. Values outside the handled ranges, such as
        /// ProfilePeriod 0 or Source_Data 2, leave that marker where it is. The whole body sits in
        /// one try, so an exception at any step skips all later steps.
        /// </summary>
        public void ReInitIndicatorButtons()
        {
            try
            {
                if (Summary_Volume == 1) { VolumesOnButton_Click(null, null); } else { VolumesOffButton_Click(null, null); }
                if (Summary_Delta == 1) { DeltaOnButton_Click(null, null); } else { DeltaOffButton_Click(null, null); }
                if (Summary_CumDelta == 1) { CumDeltaOnButton_Click(null, null); } else { CumDeltaOffButton_Click(null, null); }
                if (Summary_DeltaMinMax == 1) { DeltaMinMaxOnButton_Click(null, null); } else { DeltaMinMaxOffButton_Click(null, null); }
                if (Summary_Date == 1) { DateOnButton_Click(null, null); } else { DateOffButton_Click(null, null); }

                if (VolumeProfile_Show_onTheChart) { VolumeProfileOnButton_Click(null, null); } else { VolumeProfileOffButton_Click(null, null); }
                if (DeltaProfile_Show_onTheChart) { DeltaProfileOnButton_Click(null, null); } else { DeltaProfileOffButton_Click(null, null); }

                if (ProfilePeriod == 1) { ProfileDayButton_Click(null, null); }
                if (ProfilePeriod == 2) { ProfileWeekButton_Click(null, null); }
                if (ProfilePeriod == 3) { ProfileChartButton_Click(null, null); }
                if (ProfilePeriod == 4) { ProfileCustomButton_Click(null, null); }
                // Period 5 has no button of its own; ProfileUserStyle takes no sender and never
                // raises a restart.
                if (ProfilePeriod == 5) { ProfileUserStyle(); }

                if (Source_Data == 0) { AskBidRatioButton_Click(null, null); }
                if (Source_Data == 1) { ZeroSideButton_Click(null, null); }

                if (Calculatemode == 0) { PriceAskEqualBidButton_Click(null, null); }
                if (Calculatemode == 1) { PriceAskAboveBidButton_Click(null, null); }


                // Each slider block is skipped while its control reference is null; the Minor
                // range runs up to the lowest Major value, so the two sliders meet at
                // Imbalance_Major_LowestValue.
                if (MinorSlider != null)
                {
                    MinorSlider.Minimum = Imbalance_Minor_LowestValue;
                    MinorSlider.Maximum = Imbalance_Major_LowestValue;
                    MinorSlider.Value = Imbalance_CustomMinorStrike;
                    MinorValue.Text = Math.Round(MinorSlider.Value, 0).ToString();
                }
                if (MajorSlider != null)
                {
                    MajorSlider.Minimum = Imbalance_Major_LowestValue;
                    MajorSlider.Maximum = Imbalance_CustomMaxStrike;
                    MajorSlider.Value = Imbalance_CustomMajorStrike;
                    MajorValue.Text = Math.Round(MajorSlider.Value, 0).ToString();
                }
                if (RatioSlider != null)
                {
                    RatioSlider.Value = Imbalance_Current_RatioK;
                    // The ratio is shown with one decimal, and the check that follows uses that
                    // rounded text.
                    RatioValue.Text = Math.Round(RatioSlider.Value, 1).ToString();
                    ImbalanceMajorValue_Check();
                }

                if (ActivateOnChartButton != null)
                {
                    if (Imbalance_Show_onTheChart)
                    {
                        ActivateOnChartButton.Text = "Remove From Chart";
                    }
                    else
                    {
                        ActivateOnChartButton.Text = "Activate On Chart";
                    }
                }
                // Refreshes the tip image and the week-profile warnings to match the ProfilePeriod
                // just replayed.
                IndiMarketProfilePoint_Tip();
            }
            catch (Exception) { }

        }
        /// <summary>
        /// Hides all four sections; each menu handler calls this first so that only one section is
        /// visible at a time.
        /// </summary>
        public void IndicatorsButtonsDefaultFalse()
        {
            HeaderIndicatorsAbsoluteLayout.IsVisible = false;
            MarketProfileAbsoluteLayout.IsVisible = false;
            ImbalanceAbsoluteLayout.IsVisible = false;
            AboutIndicatorsAbsoluteLayout.IsVisible = false;
        }
        private void AboutButton_Clicked(object sender, EventArgs e)
        {
            IndicatorsButtonsDefaultFalse();
            AboutIndicatorsAbsoluteLayout.IsVisible = true;
            // The menu marker rows sit 30 units apart: 148 About, 178 header, 208 imbalance, 238
            // market profile.
            IndiActiveMenuPoint.Margin = new Thickness(8, 148, 0, 0);
        }
        private void HeaderIndicatorsButton_Clicked(object sender, EventArgs e)
        {
            IndicatorsButtonsDefaultFalse();
            HeaderIndicatorsAbsoluteLayout.IsVisible = true;
            IndiActiveMenuPoint.Margin = new Thickness(8, 178, 0, 0);
        }
        private void ImbalanceButton_Clicked(object sender, EventArgs e)
        {
            IndicatorsButtonsDefaultFalse();
            ImbalanceAbsoluteLayout.IsVisible = true;
            IndiActiveMenuPoint.Margin = new Thickness(8, 208, 0, 0);
        }
        private void IndiMarketProfileButton_Clicked(object sender, EventArgs e)
        {
            IndicatorsButtonsDefaultFalse();
            MarketProfileAbsoluteLayout.IsVisible = true;
            IndiActiveMenuPoint.Margin = new Thickness(8, 238, 0, 0);
        }
        #region HeaderIndicatorsAbsoluteLayout
        // HeaderIndicatorsButton
        public void VolumesOnButton_Click(object sender, EventArgs e)
        {
            // Markers in this section sit at x 140 for On and x 220 for Off, with rows 24 units
            // apart (0, 24, 48, 72, 96).
            VolumesButtonActive.Margin = new Thickness(140, 0, 0, 0);
            Summary_Volume = 1;
            if (sender != null)
            {
                // Only a real click, with a non-null sender, asks for an indicator restart; a
                // replay from ReInitIndicatorButtons passes null.
                Indicators_External_Restart = true;
            }
        }
        public void VolumesOffButton_Click(object sender, EventArgs e)
        {
            VolumesButtonActive.Margin = new Thickness(220, 0, 0, 0);
            Summary_Volume = 0;
            if (sender != null)
            {
                Indicators_External_Restart = true;
            }
        }
        public void DeltaOnButton_Click(object sender, EventArgs e)
        {
            DeltaButtonActive.Margin = new Thickness(140, 24, 0, 0);
            Summary_Delta = 1;
            if (sender != null)
            {
                Indicators_External_Restart = true;
            }
        }
        public void DeltaOffButton_Click(object sender, EventArgs e)
        {
            DeltaButtonActive.Margin = new Thickness(220, 24, 0, 0);
            Summary_Delta = 0;
            if (sender != null)
            {
                Indicators_External_Restart = true;
            }
        }
        public void CumDeltaOnButton_Click(object sender, EventArgs e)
        {
            CumDeltaButtonActive.Margin = new Thickness(140, 48, 0, 0);
            Summary_CumDelta = 1;
            if (sender != null)
            {
                Indicators_External_Restart = true;
            }
        }
        public void CumDeltaOffButton_Click(object sender, EventArgs e)
        {
            CumDeltaButtonActive.Margin = new Thickness(220, 48, 0, 0);
            Summary_CumDelta = 0;
            if (sender != null)
            {
                Indicators_External_Restart = true;
            }
        }
        public void DeltaMinMaxOnButton_Click(object sender, EventArgs e)
        {
            DeltaMinMaxButtonActive.Margin = new Thickness(140, 72, 0, 0);
            Summary_DeltaMinMax = 1;
            if (sender != null)
            {
                Indicators_External_Restart = true;
            }
        }
        public void DeltaMinMaxOffButton_Click(object sender, EventArgs e)
        {
            DeltaMinMaxButtonActive.Margin = new Thickness(220, 72, 0, 0);
            Summary_DeltaMinMax = 0;
            if (sender != null)
            {
                Indicators_External_Restart = true;
            }
        }
        public void DateOnButton_Click(object sender, EventArgs e)
        {
            DateButtonActive.Margin = new Thickness(140, 96, 0, 0);
            Summary_Date = 1;
            if (sender != null)
            {
                Indicators_External_Restart = true;
            }
        }
        public void DateOffButton_Click(object sender, EventArgs e)
        {
            DateButtonActive.Margin = new Thickness(220, 96, 0, 0);
            Summary_Date = 0;
            if (sender != null)
            {
                Indicators_External_Restart = true;
            }
        }
        #endregion
        #region IndiMarketProfileAbsoluteLayout
        // IndiMarketProfileButton
        public void VolumeProfileOnButton_Click(object sender, EventArgs e)
        {
            // Market-profile markers use x 140 and 240 with rows 30 units apart, and real clicks
            // set MarketProfile_External_Restart instead.
            VolumeProfileButtonActive.Margin = new Thickness(140, 0, 0, 0);
            VolumeProfile_Show_onTheChart = true;
            if (sender != null)
            {
                MarketProfile_External_Restart = true;
            }
        }
        public void VolumeProfileOffButton_Click(object sender, EventArgs e)
        {
            VolumeProfileButtonActive.Margin = new Thickness(240, 0, 0, 0);
            VolumeProfile_Show_onTheChart = false;
            if (sender != null)
            {
                MarketProfile_External_Restart = true;
            }
        }
        public void DeltaProfileOnButton_Click(object sender, EventArgs e)
        {
            DeltaProfileButtonActive.Margin = new Thickness(140, 30, 0, 0);
            DeltaProfile_Show_onTheChart = true;
            if (sender != null)
            {
                MarketProfile_External_Restart = true;
            }
        }
        public void DeltaProfileOffButton_Click(object sender, EventArgs e)
        {
            DeltaProfileButtonActive.Margin = new Thickness(240, 30, 0, 0);
            DeltaProfile_Show_onTheChart = false;
            if (sender != null)
            {
                MarketProfile_External_Restart = true;
            }
        }
        /// <summary>
        /// The period buttons form a 2×2 grid: Day (140,60), Week (240,60), Chart (140,90), Custom
        /// (240,90).
        /// </summary>
        public void ProfileDayButton_Click(object sender, EventArgs e)
        {
            ProfilePeriodButtonActive.Margin = new Thickness(140, 60, 0, 0);
            ProfilePeriod = 1;
            if (sender != null)
            {
                MarketProfile_External_Restart = true;
            }
        }
        public void ProfileWeekButton_Click(object sender, EventArgs e)
        {
            ProfilePeriodButtonActive.Margin = new Thickness(240, 60, 0, 0);
            ProfilePeriod = 2;
            if (sender != null)
            {
                MarketProfile_External_Restart = true;
            }
        }
        public void ProfileChartButton_Click(object sender, EventArgs e)
        {
            ProfilePeriodButtonActive.Margin = new Thickness(140, 90, 0, 0);
            ProfilePeriod = 3;
            if (sender != null)
            {
                MarketProfile_External_Restart = true;
            }
        }
        public void ProfileCustomButton_Click(object sender, EventArgs e)
        {
            ProfilePeriodButtonActive.Margin = new Thickness(240, 90, 0, 0);
            ProfilePeriod = 4;
            if (sender != null)
            {
                MarketProfile_External_Restart = true;
            }
        }
        public void ProfileUserStyle()
        {
            // Moves the marker to y 900, far below the 60 and 90 rows the period buttons use, so
            // it sits away from all four of them.
            ProfilePeriodButtonActive.Margin = new Thickness(240, 900, 0, 0);
            ProfilePeriod = 5;
        }
        /// <summary>
        /// Replaces the tip image each call, since Clear comes before Add so only one image
        /// remains. It then shows the week warnings when the Week period is chosen and the chart's
        /// earliest time is later than the Monday of the week containing the chart's latest time.
        /// </summary>
        public void IndiMarketProfilePoint_Tip()
        {
            Image image = new Image
            {
                Source = ImageSource.FromStream(() => MarketProfileTip.Image.AsStream())
            };
            image.WidthRequest = 301;
            image.HeightRequest = 37;
            image.Margin = new Thickness(0, 0, 0, 0);
            MPTIP.Children.Clear();
            MPTIP.Add(image);

            DateTime MinChartTime = MainPage.Workspace.MinTime;
            WeekProfileWarning1.IsVisible = false;
            WeekProfileWarning2.IsVisible = false;
            if (MinChartTime != DateTime.MinValue && ProfilePeriod == 2)
            {
                DateTime mpMaxTime = MainPage.Workspace.MaxTime;
                // Only hours and minutes are removed; seconds and fractions remain in the value
                // compared below.
                mpMaxTime = mpMaxTime.AddHours(-mpMaxTime.Hour).AddMinutes(-mpMaxTime.Minute);

                int wd = (int)mpMaxTime.DayOfWeek;
                // DayOfWeek has Sunday as 0, so it is mapped to 7, making Monday 1: Wednesday (3)
                // goes back 2 days, Sunday goes back 6, and Monday stays put.
                if (wd == 0) { wd = 7; }
                mpMaxTime = mpMaxTime.AddDays(0 - (wd - 1));
                // A week start earlier than the chart's first bar means the loaded data does not
                // cover the whole week.
                if (mpMaxTime < MinChartTime)
                {
                    WeekProfileWarning1.IsVisible = true;
                    WeekProfileWarning2.IsVisible = true;
                }
            }
        }
        #endregion
        #region ImbalanceAbsoluteLayout
        /// <summary>
        /// Imbalance source: 0 is the ask/bid ratio and 1 is the zero-side mode. Markers sit at x
        /// 110 and 240; real clicks set Imbalance_External_Restart.
        /// </summary>
        public void AskBidRatioButton_Click(object sender, EventArgs e)
        {
            RatioButtonActive.Margin = new Thickness(110, 0, 0, 0);
            Source_Data = 0;
            if (sender != null)
            {
                Imbalance_External_Restart = true;
            }
        }
        public void ZeroSideButton_Click(object sender, EventArgs e)
        {
            RatioButtonActive.Margin = new Thickness(240, 0, 0, 0);
            Source_Data = 1;
            if (sender != null)
            {
                Imbalance_External_Restart = true;
            }
        }
        public void PriceAskEqualBidButton_Click(object sender, EventArgs e)
        {
            PriceAskBidButtonActive.Margin = new Thickness(110, 30, 0, 0);
            Calculatemode = 0;
            if (sender != null)
            {
                Imbalance_External_Restart = true;
            }
        }
        public void PriceAskAboveBidButton_Click(object sender, EventArgs e)
        {
            PriceAskBidButtonActive.Margin = new Thickness(240, 30, 0, 0);
            Calculatemode = 1;
            if (sender != null)
            {
                Imbalance_External_Restart = true;
            }
        }
        /// <summary>
        /// Loads the imbalance dialog from the stored values. Unlike ReInitIndicatorButtons it has
        /// no null checks and no try, so the sliders must already exist. The Major value is capped
        /// at the custom maximum, so a stored 500 with a maximum of 300 shows 300.
        /// </summary>
        public void SetDialogValues()
        {
            MinorSlider.Value = Imbalance_CustomMinorStrike;
            MinorSlider.Minimum = Imbalance_Minor_LowestValue;
            MinorSlider.Maximum = Imbalance_Major_LowestValue;
            MajorSlider.Minimum = Imbalance_Major_LowestValue;
            MajorSlider.Maximum = Imbalance_CustomMaxStrike;
            MajorSlider.Value = Imbalance_CustomMajorStrike > Imbalance_CustomMaxStrike ? Imbalance_CustomMaxStrike : Imbalance_CustomMajorStrike;
            MinorValue.Text = Math.Round(MinorSlider.Value, 0).ToString();
            MajorValue.Text = Math.Round(MajorSlider.Value, 0).ToString();
            RatioSlider.Value = Imbalance_Current_RatioK;
            RatioValue.Text = Math.Round(RatioSlider.Value, 1).ToString();
            ImbalanceMajorValue_Check();
        }
        /// <summary>
        /// Warns when Major is below Minor × ratio while the ask/bid ratio source (Source_Data 0)
        /// is active. For Minor 10 and ratio 2.5 the minimum is (int)25.0 = 25, so a Major of 20
        /// shows "Actual Major minimum value is 25". Text is cleared first, so a parse failure
        /// caught below leaves no warning.
        /// </summary>
        public void ImbalanceMajorValue_Check()
        {
            if (ImbalanceMajorWarning == null) { return; }
            ImbalanceMajorWarning.Text = "";
            try
            {
                int calcMinimum = (int)(Convert.ToInt32(MinorValue.Text) * Math.Round(StringToDouble(RatioValue.Text), 1));
                if (Convert.ToInt32(MajorValue.Text) < calcMinimum && Source_Data == 0)
                {
                    ImbalanceMajorWarning.Text = "Actual Major minimum value is " + calcMinimum.ToString();
                }
            }
            catch { }
        }
        /// <summary>
        /// Updates only the displayed text; the stored ratio and the restart flag change only when
        /// RatioValue loses focus.
        /// </summary>
        private void RatioSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (RatioValue != null && RatioSlider != null)
            {
                RatioValue.Text = Math.Round(RatioSlider.Value, 1).ToString();
            }
        }
        /// <summary>
        /// Commits the typed ratio. It is rounded to one decimal and clamped to the slider range;
        /// with a range of 1 to 5, "7.26" becomes 7.3 and then 5. Text that cannot be parsed leaves
        /// ratio at 0, which is then raised to the slider Minimum.
        /// </summary>
        private void RatioValue_Unfocused(object sender, FocusEventArgs e)
        {
            // Returns without doing anything if the entry has focus again by the time this event
            // runs.
            if (RatioValue.IsFocused) { return; }
            double ratio = 0;
            try
            {
                ratio = Math.Round(StringToDouble(RatioValue.Text), 1);
            }
            catch (Exception) { }
            if (ratio < RatioSlider.Minimum) { ratio = RatioSlider.Minimum; }
            if (ratio > RatioSlider.Maximum) { ratio = RatioSlider.Maximum; }
            RatioSlider.Value = ratio;
            RatioValue.Text = ratio.ToString();
            ImbalanceMajorValue_Check();
            // Only a changed value is stored, and a restart is requested only while the imbalance
            // indicator is on the chart.
            if (ratio != Imbalance_Current_RatioK)
            {
                Imbalance_Current_RatioK = ratio;
                if (Imbalance_Show_onTheChart)
                {
                    Imbalance_External_Restart = true;
                }
            }
        }


        #endregion
        #endregion
    }
}
