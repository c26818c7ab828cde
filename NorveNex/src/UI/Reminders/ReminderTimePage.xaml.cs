/*
 * Lets the user choose up to six alert times for one or more reminders, then checks them and
 * stores them. Slot one sits in its own list and slots two to six in a second list; when previous
 * reminders are given, the first one's times fill these slots. On continue, Button_Clicked checks
 * the entries and copies the same times into every new reminder. It then checks the notification
 * limit, deletes the previous reminders and their snooze links, and saves each new reminder
 * through SaveReminder, which may merge it with stored reminders of the same medication, type and
 * description. Finally it reschedules and runs the completion callback, and the optional
 * scheduled-tracker ID is kept in step on every save and removal.
 */
using NorveNex.DependencyServices;
using NorveNex.Models.Permissions;
using NorveNex.Models.Reminders;
using NorveNex.UI.Onboarding;
using NorveNex.UI.ReusableControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PermissionManager = NorveNex.Models.Permissions.PermissionManager;

namespace NorveNex.UI.Reminders
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class ReminderTimePage : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Holds exactly one slot, numbered 1; Button_Clicked requires it to be filled before
        /// anything else is checked.
        /// </summary>
        readonly ObservableCollection<ReminderTimeListViewSource> _firstReminderTimeCollection = new ObservableCollection<ReminderTimeListViewSource>();
        /// <summary>
        /// Holds five slots, numbered 2 to 6, so at most six times can be set in all; empty slots
        /// here are skipped on save.
        /// </summary>
        readonly ObservableCollection<ReminderTimeListViewSource> _secondReminderTimeCollection = new ObservableCollection<ReminderTimeListViewSource>();

        /// <summary>
        /// Every reminder in this list receives the same times on save; element 0 alone decides the
        /// reminder type and the one-time date used in the past-time checks.
        /// </summary>
        readonly List<Models.Reminders.Reminder> _newReminders;
        /// <summary>
        /// Null when creating; otherwise these reminders are deleted and replaced on save, and
        /// element 0 supplies the times shown at start.
        /// </summary>
        readonly List<Models.Reminders.Reminder> _prevReminders;

        private readonly Lazy<PermissionManager> _permissionManager = new Lazy<PermissionManager>( () => new PermissionManager() );

        /// <summary>
        /// Run once saving finishes, either directly or through CompleteReminder after the
        /// notification permission page.
        /// </summary>
        private readonly Action _action;

        /// <summary>
        /// When not null or empty, the ScheduledReminder with this ID has its ReminderIDs list
        /// updated on every save and removal made here.
        /// </summary>
        private readonly string _scheduledTrackerID;

        /// <summary>
        /// Gates the past-time check in DatePickerEntryTextChanged; true from the start when there
        /// are no previous reminders.
        /// </summary>
        private bool _allPreviousReminderTimesSet;
        /// <summary>
        /// Counts text-change events while previous times are loaded, until it reaches the number
        /// of previous times.
        /// </summary>
        private int _previousReminderTimesCounter;

        public ReminderTimePage( List<Models.Reminders.Reminder> passedReminders, int currentPage, int totalPages, List<Models.Reminders.Reminder> previousReminders, Action action, string scheduledTrackerId )
        {
            // Must run before SetUpUi, which uses the controls declared in the XAML.
            InitializeComponent();

            _action = action;
            _newReminders = 
                passedReminders;

            _prevReminders = previousReminders;
            _scheduledTrackerID = scheduledTrackerId;

            SetUpUi( currentPage, totalPages );
        }

        private void SetUpUi( int currentPage, int totalPages )
        {
            ContinueReminderButton.TitleTextLabel.Lines = 1;
            ContinueReminderButton.TitleTextLabel.AutoFit = Forms9Patch.AutoFit.Width;

            // The pager shows which step of the flow this page is, and sits in row 0 of the bottom
            // bar.
            var pager = new EVVORIOPager( currentPage, totalPages );
            Grid.SetRow( pager, 0 );
            BottomBar.Children.Add( pager );

            _firstReminderTimeCollection.Add( new ReminderTimeListViewSource( 1 ) );

            for ( var i = 2; i < 7; i++ )
            {
                _secondReminderTimeCollection.Add( new ReminderTimeListViewSource( i ) );
            }

            // Previous time i goes to the first slot when i is 0 and otherwise to second-list slot
            // i - 1, so with three stored times slots 1, 2 and 3 are filled. Times are converted
            // to local time before display.
            if ( _prevReminders != null )
            {
                var firstReminderSet = true;

                for ( var i = 0; i < _prevReminders[ 0 ].TimeOfDay.Count; i++ )
                {
                    if ( firstReminderSet )
                    {
                        _firstReminderTimeCollection[ 0 ].AlertTime = _prevReminders[ 0 ].TimeOfDay[ i ].ToLocalTime().ToString( "h: mm tt" );
                        firstReminderSet = false;
                    }
                    else
                    {
                        _secondReminderTimeCollection[ i - 1 ].AlertTime = _prevReminders[ 0 ].TimeOfDay[ i ].ToLocalTime().ToString( "h: mm tt" );
                    }
                }
            }
            else
            {
                // With nothing to prefill, every later text change in a time entry is checked
                // against the current time.
                _allPreviousReminderTimesSet = true;
            }

            FirstTimeListView.ItemsSource = _firstReminderTimeCollection;
            SecondTimeListView.ItemsSource = _secondReminderTimeCollection;
        }

        async void Button_Clicked( object sender, EventArgs e )
        {
            var setTimeEmpty = true;
            var firstReminderedSet = false;
            // True only for one-time reminders; only these get the past-time check, because only
            // they have a fixed date.
            var reminderListEmpty = _newReminders[ 0 ].Type == ReminderType.OneTime;
            var selectedTime = _firstReminderTimeCollection[ 0 ].AlertTime;

            var emptyAlertTime = string.IsNullOrEmpty( selectedTime );

            if ( !emptyAlertTime && reminderListEmpty
                && DateTime.TryParse( selectedTime, out var firstTime ) )
            {
                // The one-time date's day plus the chosen time of day: with a date of today, 9:00
                // AM entered and a current time of 10:30 AM, this is true and saving stops.
                firstReminderedSet = _newReminders[ 0 ].OneTimeDate.Date.Add( firstTime.TimeOfDay ) < DateTime.Now;
            }

            foreach ( var listItem in _secondReminderTimeCollection )
            {
                if ( string.IsNullOrEmpty( listItem.AlertTime ) )
                {
                    continue;
                }

                // Any non-empty second slot marks at least one time as set, which picks the error
                // message below when slot one is empty.
                setTimeEmpty = false;

                if ( !reminderListEmpty || !DateTime.TryParse( listItem.AlertTime, out var itemTime ) )
                {
                    continue;
                }

                if ( _newReminders[ 0 ].OneTimeDate.Date.Add( itemTime.TimeOfDay ) < DateTime.Now )
                {
                    firstReminderedSet = true;
                }
            }

            // An empty first slot blocks saving even when later slots are filled.
            if ( emptyAlertTime )
            {
                if ( setTimeEmpty )
                {
                    await DisplayAlert( AppResources.Error, AppResources.TimeSelectionReminder_NoReminderSet_ErrorText, AppResources.Okay );
                }
                else
                {
                    await DisplayAlert( AppResources.Error, AppResources.TimeSelectionReminder_NoFirstReminderSet_ErrorText, AppResources.Okay );
                }

                return;
            }

            if ( firstReminderedSet )
            {
                await DisplayAlert( AppResources.Error, AppResources.TimeSelectionReminder_TimePassed_ErrorText, AppResources.Okay );
                return;
            }

            var validTimes = true;

            foreach ( var reminder in _newReminders )
            {
                // Times are rebuilt from the slots on every save, so earlier values on the
                // reminder are dropped.
                reminder.TimeOfDay.Clear();

                foreach ( var listItem in _firstReminderTimeCollection )
                {
                    if ( DateTime.TryParse( listItem.AlertTime, out var time ) )
                    {
                        reminder.TimeOfDay.Add( time );
                    }
                    else
                    {
                        // The first slot is non-empty here, so this only happens when its text
                        // does not parse as a time.
                        validTimes = false;
                    }
                }

                // Empty or unparsable second slots are skipped, but a time equal to one already
                // added marks the whole entry invalid.
                foreach ( ReminderTimeListViewSource listItem in SecondTimeListView.ItemsSource )
                {
                    if ( !DateTime.TryParse( listItem.AlertTime, out var time ) )
                    {
                        continue;
                    }

                    if ( !reminder.TimeOfDay.Contains( time ) )
                    {
                        reminder.TimeOfDay.Add( time );
                    }
                    else
                    {
                        validTimes = false;
                    }
                }
            }

            var ids = new List<string>();

            if ( _prevReminders != null )
            {
                // The IDs of the reminders being replaced are passed with the stored snoozes when
                // counting the notifications already in place.
                ids.AddRange( _prevReminders.Select( x => x.ReminderID ) );
            }

            var newRemindersNotificationCount = ReminderManager.CountNotificationsFor( _newReminders );
            var snoozeNotifications = RealmManager.Realm.All<SnoozeNotification>().ToList();
            var initialNotificationsCount = ReminderManager.InitialNotificationCount( snoozeNotifications, null, ids );
            var combinedNotificationCount = initialNotificationsCount + newRemindersNotificationCount;

            // The new reminders' notifications are added to that existing count before testing the
            // limit.
            var countWithinLimits = !ReminderManager.NoticationCountExceedsLimit( combinedNotificationCount );

            if ( countWithinLimits && validTimes )
            {
                // Previous reminders are deleted before the new ones are saved, so SaveReminder's
                // duplicate and merge queries do not match the reminder being replaced.
                if ( _prevReminders != null )
                {

                    foreach ( var prevReminder in _prevReminders )
                    {
                        var snoozeNotificationsForReminder = RealmManager.Realm.All<SnoozeNotification>().ToList().Where( snooze =>
                            snooze.ReminderIDs.Contains( prevReminder.ReminderID ) ).ToList();

                        if ( snoozeNotificationsForReminder.Count > 0 )
                        {
                            foreach ( var snooze in snoozeNotificationsForReminder.Where( snooze =>
                                snooze.ReminderIDs.Contains( prevReminder.ReminderID ) ) )
                            {
                                RealmManager.Realm.Write( () =>
                                {
                                    // Each snooze loses the replaced reminder's ID, and a snooze
                                    // left with no IDs is removed within the same write.
                                    snooze.ReminderIDs.Remove( prevReminder.ReminderID );

                                    if ( snooze.ReminderIDs.Count == 0 )
                                    {
                                        RealmManager.Realm.Remove( snooze );
                                    }
                                } );
                            }
                        }

                        RemoveReminderHandleTracker( prevReminder );
                    }
                }

                foreach ( var reminder in _newReminders )
                {
                    SaveReminder( reminder );
                }

                await DependencyService.Get<ILoadingScreen>().ShowLoadingScreen( AppResources.LoadingMessage_SaveReminder );
                // Scheduling runs only after every new reminder has been written, and the loading
                // screen covers it.
                await ReminderManager.ScheduleReminders();
                await DependencyService.Get<ILoadingScreen>().HideLoadingScreen();

                if ( _permissionManager.Value.ShouldAskForNotificationPermissions( out var shouldAsk, true ) )
                {
                    // The permission page gets CompleteReminder as its callback, so _action still
                    // runs once the user finishes there.
                    await Navigation.PushAsync( new NotificationPermissions( false, shouldAsk, false, CompleteReminder, "Notification_Permissions_Reminders" ) );
                }
                else
                {
                    _action();
                }
            }
            else if ( validTimes )
            {
                await DisplayAlert( AppResources.Error, AppResources.TimeSelectionReminder_ReminderLimitExceeded_ErrorText, AppResources.Okay );
            }
            else
            {
                await DisplayAlert( AppResources.Error, AppResources.TimeSelectionReminder_InvalidReminderTimeSet, AppResources.Okay );
            }
        }

        private void CompleteReminder()
        {
            _action();
        }

        private void SaveReminder( Models.Reminders.Reminder reminder )
        {
            // Reads all stored reminders once; both the duplicate check and the merge search below
            // use this snapshot.
            var realmList = RealmManager.All<Models.Reminders.Reminder>().ToList();

            DuplicateReminderCheck( realmList, reminder, () =>
            {
                // Matching here is by medication RxID, type and description. It runs only when no
                // stored reminder already has the same medication, description and times.
                var sameTypeInRealm = realmList.Where( r =>
                        r.Medication?.RxID == reminder?.Medication?.RxID
                        && r.Type == reminder?.Type
                        && r.Description == reminder.Description )
                    .ToList();

                if ( sameTypeInRealm.Count > 0 )
                {
                    CombineWithExistingReminders( reminder, sameTypeInRealm );
                }
                else
                {
                    SaveReminderToRealmHandleTracker( reminder );
                }
            } );
        }

        /// <summary>
        /// Merges the new reminder with stored reminders of the same kind into as few reminders as
        /// possible, with at most six times each.
        /// </summary>
        private void CombineWithExistingReminders( Models.Reminders.Reminder reminder,
            List<Models.Reminders.Reminder> sameTypeInRealm )
        {
            var combinedReminderTimeOfDayList = new List<TimeSpan>();
            var reminderIDList = new List<string>();

            var newConsolidatedReminders = new List<Models.Reminders.Reminder>();

            foreach ( var realmReminder in sameTypeInRealm )
            {
                // Times are reduced to local time of day, so the same clock time stored on
                // different dates counts as one time.
                combinedReminderTimeOfDayList.AddRange(
                    realmReminder.TimeOfDay.Select<DateTimeOffset, TimeSpan>( time =>
                        time.ToLocalTime().TimeOfDay ) );
                reminderIDList.Add( realmReminder.ReminderID );
            }

            combinedReminderTimeOfDayList.AddRange( reminder.TimeOfDay.Select( time =>
                time.ToLocalTime().TimeOfDay ) );

            // Duplicate times are removed before sorting. For example, stored 8:00 and 12:00 with
            // new 12:00 and 18:00 give 8:00, 12:00, 18:00.
            var distinctSortedCombinedList = new List<TimeSpan>( new HashSet<TimeSpan>( combinedReminderTimeOfDayList ) )
                .OrderBy( x => x )
                .ToList();

            var reminderBins = new List<List<TimeSpan>>();

            // Splits the sorted times into groups of six: eight distinct times give one group of
            // six and one of two, and each group becomes its own reminder.
            for ( var i = 0; i < distinctSortedCombinedList.Count; i += 6 )
            {
                reminderBins.Add(
                    distinctSortedCombinedList.GetRange( i, Math.Min( 6, distinctSortedCombinedList.Count - i ) ) );
            }

            foreach ( var alertTimeBin in reminderBins )
            {
                // Each merged reminder gets a fresh ID and copies its date, medication, patient
                // and type fields from the incoming reminder, not from the stored ones.
                var newReminderInBin = new Models.Reminders.Reminder
                {
                    ReminderID = Guid.NewGuid().ToString(),
                    DayOfMonth = reminder.DayOfMonth,
                    OneTimeActualFireDate =
                        reminder.OneTimeActualFireDate,
                    OneTimeDate = reminder.OneTimeDate,
                    Medication = reminder.Medication,
                    Patient = reminder.Patient,
                    Type = reminder.Type
                };

                newReminderInBin.SetWeekdays( reminder.Weekdays );

                // Times are attached to today's local date; only their time of day carries
                // meaning.
                var alertTimeInBin = alertTimeBin.Select( time =>
                        new DateTimeOffset( DateTime.Now.Date ).Add( time ) )
                    .ToList();

                newReminderInBin.TimeOfDay.AddRange( alertTimeInBin );

                newConsolidatedReminders.Add( newReminderInBin );
            }

            var snoozeNotifications = RealmManager.All<SnoozeNotification>().ToList();

            if ( snoozeNotifications.Count > 0 )
            {
                foreach ( var snooze in snoozeNotifications )
                {
                    // Every snooze pointing at a merged-away reminder is moved to the first new
                    // reminder, whichever group its time landed in.
                    foreach ( var id in reminderIDList.Where( id => snooze.ReminderIDs.Contains( id ) ) )
                    {
                        RealmManager.Write( () =>
                        {
                            snooze.ReminderIDs.Remove( id );
                            snooze.ReminderIDs.Add( newConsolidatedReminders[ 0 ].ReminderID );
                        } );
                    }
                }
            }

            // The stored reminders are removed only after their IDs have been moved off the
            // snoozes above.
            foreach ( var reminderToDelete in sameTypeInRealm )
            {
                RemoveReminderHandleTracker( reminderToDelete );
            }

            foreach ( var reminderToSave in newConsolidatedReminders )
            {
                SaveReminderToRealmHandleTracker( reminderToSave );
            }
        }

        private void SaveReminderToRealmHandleTracker( Models.Reminders.Reminder reminder )
        {
            // The reminder and the tracker's ID list are updated in one write, so they change
            // together.
            RealmManager.Write( () =>
            {
                RealmManager.AddOrUpdate( reminder );

                if ( !string.IsNullOrEmpty( _scheduledTrackerID ) )
                {
                    RealmManager.Find<ScheduledReminder>( _scheduledTrackerID ).ReminderIDs.Add( reminder.ReminderID );
                }
            } );
        }

        private void RemoveReminderHandleTracker( Models.Reminders.Reminder reminder )
        {
            RealmManager.Write( () =>
            {
                // The tracker entry is dropped first, while the reminder's ID is still read from
                // an object not yet removed.
                if ( !string.IsNullOrEmpty( _scheduledTrackerID ) )
                {
                    RealmManager.Find<ScheduledReminder>( _scheduledTrackerID )?.ReminderIDs.Remove( reminder.ReminderID );
                }

                RealmManager.Remove( reminder );
            } );
        }

        /// <summary>
        /// Runs the action only when the list is non-null and no stored reminder has the same
        /// medication RxID, description and times string. A null list skips the action, and an
        /// exact duplicate is silently not saved.
        /// </summary>
        private void DuplicateReminderCheck( List<Models.Reminders.Reminder> realmList, Models.Reminders.Reminder reminder, Action action )
        {
            var sortSameMedAndTypeList = realmList?.Where( x =>
                    x?.Medication?.RxID == reminder?.Medication?.RxID &&
                    x?.Description == reminder?.Description &&
                    x?.TimesOfDayString == reminder?.TimesOfDayString)
                .ToList();
            if ( sortSameMedAndTypeList?.Count == 0 )
            {
                action?.Invoke();
            }
        }

        private void DatePickerEntryTextChanged( object sender, Xamarin.Forms.TextChangedEventArgs e )
        {
            // Only one-time reminders have a date against which a time can be in the past.
            if ( _newReminders[ 0 ].Type != ReminderType.OneTime )
            {
                return;
            }

            if ( _allPreviousReminderTimesSet )
            {
                if ( string.IsNullOrEmpty( e.NewTextValue ) || !DateTime.TryParse( e.NewTextValue, out var selectedTime ) )
                {
                    return;
                }

                var now = DateTime.Now;
                selectedTime = _newReminders[ 0 ].OneTimeDate.Date;
                // The entered time of day is added to the one-time date's day and compared with
                // now; the alert is not awaited, so the entry keeps its value.
                if ( selectedTime.Add( DateTime.Parse( e.NewTextValue ).TimeOfDay ) < now )
                {
                    DisplayAlert( AppResources.Error, AppResources.TimeSelectionReminder_TimePassedSingular_ErrorText, AppResources.Okay );
                }
            }
            else if ( _prevReminders != null && _previousReminderTimesCounter <= _prevReminders[ 0 ].TimeOfDay.Count )
            {
                if ( _previousReminderTimesCounter == _prevReminders[ 0 ].TimeOfDay.Count )
                {
                    _allPreviousReminderTimesSet = true;
                    return;
                }

                _previousReminderTimesCounter++;
            }
        }
    }
}
