/*
 * Keeps a start count and an asked flag in the app's isolated storage settings. IsTimeForReview
 * counts the current start once and reports whether at least five starts have been reached without
 * the user having been asked. PromptUser stores the flag before asking, so the prompt appears at
 * most once, whatever the answer.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Tasks;

namespace PhotoLight
{
    /// <summary>Counts the app's starts and, once, after a few, asks whether to review the app.</summary>
    public static class ReviewBugger
    {
        private const int StartsBeforeAsking = 5;
        private const string StartsKey = "ReviewBuggerStarts";
        private const string AskedKey = "ReviewBuggerAsked";

        /// <summary>The start already counted; each start of the app makes a new App.</summary>
        private static Application countedStart;

        public static bool IsTimeForReview()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // With no stored count yet, as on the first start, the count begins at 0.
            int starts = settings.Contains(StartsKey) ? (int)settings[StartsKey] : 0;
            // Comparing against Application.Current counts one start per App instance, so repeated
            // calls in one run add only once. For example, the first call on the fifth start
            // raises the count to 5 and returns true.
            if (countedStart != Application.Current)
            {
                countedStart = Application.Current;
                starts++;
                settings[StartsKey] = starts;
                settings.Save();
            }
            return starts >= StartsBeforeAsking && !settings.Contains(AskedKey);
        }

        public static void PromptUser()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            settings[AskedKey] = true;
            settings.Save();
            if (MessageBox.Show("Enjoying PhotoLight? Would you like to review it?", "Review", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                new MarketplaceReviewTask().Show();
            }
        }
    }
}
