/*
 * Drives a day/month/year picker built from labels, plus/minus buttons and two typed inputs, and
 * keeps the chosen date in three counters. The button handlers first reload the counters from the
 * labels, so the labels lead. They then step the day, month or year with wrap-around and recompute
 * MaxDate for the month. Typed input is clamped in the onChange handlers, and the month step and
 * typed-day clamp use whatever MaxDate the last step stored. Awake publishes the instance for the
 * static GetCurrentDate, OnEnable wires the inputs before Start seeds the labels, and
 * UpdateObjects can rebind everything to another set of widgets.
 */
using System;
using UnityEngine;

public class DateHandler : MonoBehaviour
{
  

    /// <summary>
    /// Set in Awake; the last DateHandler to wake wins, and GetCurrentDate reads through it.
    /// </summary>
    public static DateHandler instance;

    /// <summary>
    /// These names double as the lookup table for getMonthIndex, which turns a label's text back
    /// into a 1-based month number.
    /// </summary>
    public static string[] Months = new string[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

    [HideInInspector]
    public int MaxDate = 31;

    /// <summary>
    /// Indexed by month minus one. A year divisible by 4 uses the leap table, so 2012 gives
    /// February 29 days and 2011 gives 28.
    /// </summary>
    public int[] MaxDatesNonLeap = new int[] { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    public int[] MaxDatesLeap = new int[] { 31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

    /// <summary>
    /// Lower bound for year stepping and typed years; UpdateObjects sets it to the current year
    /// minus 18.
    /// </summary>
    public int MinYear;
    public int MaxYear;

    public UILabel DateLabel, MonthLabel, YearLabel;
    /// <summary>
    /// Day and month are 1-based; the year counter holds the calendar year itself, not an offset.
    /// </summary>
    int currDateIndex = 1, currMonthIndex = 1, currYearIndex;

    public UIInput dateValue, yearValue;

    UILabel DateInputCaret, YearInputCaret;

    void Awake()
    {
        DateHandler.instance = this;
    }

    void Start()
    {
        // The latest selectable year is three years before today; stepping the year past it wraps
        // to MinYear.
        MaxYear = System.DateTime.Today.AddYears(-3).Year;

        MaxDate = 31;
        DateLabel.text = "1";
        MonthLabel.text = Months[0];

        // The default year depends on whether the profile panel is showing.
        if (ProfileUIManager.instance.MyProfilePanel.activeInHierarchy)
            YearLabel.text = "2010";
        else
            YearLabel.text = "1995";

        currMonthIndex = 1;
        currYearIndex = int.Parse(YearLabel.text);

        YearInputCaret = GameObject.Find("Year/InputCaret").GetComponent<UILabel>();
    }

    void OnEnable()
    {
        dateValue = transform.FindChild("Date/Value").GetComponent<UIInput>();
        yearValue = transform.FindChild("Year/Value").GetComponent<UIInput>();

        // A handler is added only when the list is empty, so re-enabling the object does not
        // register it twice.
        if (dateValue.onChange.Count == 0)
            dateValue.onChange.Add(new EventDelegate(OnDateInputChanged));

        if (yearValue.onChange.Count == 0)
            yearValue.onChange.Add(new EventDelegate(OnYearInputChanged));

        YearInputCaret = GameObject.Find("Year/InputCaret").GetComponent<UILabel>();
    }

    public void OnDateInputChanged()
    {
        if (dateValue != null)
        {
            // -1 marks an empty field, which leaves currDateIndex unchanged. A day above MaxDate
            // is rewritten to MaxDate and 0 becomes 1, and the counter is then reparsed from the
            // corrected text: with MaxDate 30, typing 45 leaves 30 in both the field and
            // currDateIndex.
            int _date = -1;
            if (dateValue.value != string.Empty)
                _date = int.Parse(dateValue.value);

            if (_date > MaxDate)
                dateValue.value = MaxDate.ToString();

            if (_date == 0)
            {
                dateValue.value = "1";
                DateLabel.text = "1";
            }

            if(_date != -1)
                currDateIndex = int.Parse(dateValue.value);
            
        }
        else {
            Debug.LogError("dateValue UIInput not referenced. Please check code");
        }
    }

    public void OnYearInputChanged()
    {
        if (yearValue != null)
        {
            // Only a complete four-digit entry is checked, so partial typing such as "19" is
            // neither clamped nor stored. A full year above MaxYear or below MinYear is replaced
            // by that bound before being read into currYearIndex.
            if (yearValue.value.Length == 4)
            {
                int _year = 0;
                if (yearValue.value != string.Empty)
                    _year = int.Parse(yearValue.value);

                if (_year > MaxYear)
                    yearValue.value = MaxYear.ToString();

                else if (_year < MinYear)
                    yearValue.value = MinYear.ToString();

                if(_year != 0)
                    currYearIndex = int.Parse(yearValue.value);                
            }

            // The year caret is hidden after every change to the year field.
            if (YearInputCaret != null)
                YearInputCaret.enabled = false;
        }
        else
        {
            Debug.LogError("dateValue UIInput not referenced. Please check code");
        }
    }

    public void OnPlusPressed(GameObject sender)
    {
        // Counters are reloaded from the labels, so label changes made elsewhere are picked up
        // before stepping.
        currYearIndex = int.Parse(YearLabel.text);
        currDateIndex = int.Parse(DateLabel.text);
        currMonthIndex = getMonthIndex(MonthLabel.text);

        // The sender's parent name picks the field: "Date", "Month", otherwise the year.
        if (sender.transform.parent.name == "Date")
        {
            // Checking for leap year
            if ((currYearIndex) % 4 == 0)
                MaxDate = MaxDatesLeap[currMonthIndex - 1];
            else
                MaxDate = MaxDatesNonLeap[currMonthIndex - 1];

            // The day wraps from the month's last day back to 1; 28 February in 2011 goes to 1.
            currDateIndex++;
            if (currDateIndex > MaxDate)
                currDateIndex = 1;

           

            DateLabel.text = currDateIndex.ToString();
            dateValue.value = DateLabel.text;
        }
        else if (sender.transform.parent.name == "Month")
        {
            // A day at the end of the month stays at the end of the new month. Comparing with the
            // stored MaxDate catches the old month's last day, and the January check catches days
            // past February's length: 29 January 2011 gives 29 >= 28, so February shows 28. Only
            // the day label is updated here, not the typed field.
            bool changeDate = false;
            if (currDateIndex >= MaxDate)
                changeDate = true;

            if (currMonthIndex == 1)
            {
                if (currDateIndex >= ((currYearIndex) % 4 == 0 ? MaxDatesLeap[1] : MaxDatesNonLeap[1]))
                    changeDate = true;
            }

            currMonthIndex++;
            if (currMonthIndex > Months.Length)
                currMonthIndex = 1;

            MonthLabel.text = Months[currMonthIndex - 1];

            if ((currYearIndex) % 4 == 0)
                MaxDate = MaxDatesLeap[currMonthIndex - 1];
            else
                MaxDate = MaxDatesNonLeap[currMonthIndex - 1];
            
            if (changeDate)
            {
                currDateIndex = MaxDate;
                DateLabel.text = currDateIndex.ToString();
            }
        }
        else
        {
            // The year wraps from MaxYear to MinYear. If the day no longer fits the month in the
            // new year, as 29 February moving to a non-leap year, the typed day field is lowered
            // to the new MaxDate.
            currYearIndex++;
            if (currYearIndex > MaxYear)
                currYearIndex = MinYear;

            YearLabel.text = currYearIndex.ToString();
            yearValue.value = YearLabel.text;
            

            if (currYearIndex % 4 == 0)
                MaxDate = MaxDatesLeap[currMonthIndex - 1];
            else
                MaxDate = MaxDatesNonLeap[currMonthIndex - 1];
            if (currDateIndex > MaxDate)
                dateValue.value = MaxDate.ToString();
        }
    }

    public void OnMinusPressed(GameObject sender)
    {
        currYearIndex = int.Parse(YearLabel.text);
        currDateIndex = int.Parse(DateLabel.text);
        currMonthIndex = getMonthIndex(MonthLabel.text);

        if (sender.transform.parent.name == "Date")
        {
            // Checking for leap year
            if ((currYearIndex) % 4 == 0)
                MaxDate = MaxDatesLeap[currMonthIndex - 1];
            else
                MaxDate = MaxDatesNonLeap[currMonthIndex - 1];

            // Stepping below 1 wraps to the month's last day.
            currDateIndex--;
            if (currDateIndex == 0)
                currDateIndex = MaxDate;

            DateLabel.text = currDateIndex.ToString();
            dateValue.value = DateLabel.text;
        }
        else if (sender.transform.parent.name == "Month")
        {
            // Mirrors the plus case: going back from March uses February's length, so 30 March
            // 2012 becomes 29 February, and a day at the stored MaxDate also snaps to the previous
            // month's last day.
            bool changeDate = false;
            if (currDateIndex >= MaxDate)
                changeDate = true;

            if (currMonthIndex == 3)
            {
                if (currDateIndex >= ((currYearIndex) % 4 == 0 ? MaxDatesLeap[1] : MaxDatesNonLeap[1]))
                    changeDate = true;
            }

            currMonthIndex--;
            if (currMonthIndex < 1)
                currMonthIndex = Months.Length;

            MonthLabel.text = Months[currMonthIndex - 1];

            if ((currYearIndex) % 4 == 0)
                MaxDate = MaxDatesLeap[currMonthIndex - 1];
            else
                MaxDate = MaxDatesNonLeap[currMonthIndex - 1];

            if (changeDate)
            {
                currDateIndex = MaxDate;
                DateLabel.text = currDateIndex.ToString();
            }
        }
        else
        {
            // Below MinYear the year wraps to MaxYear.
            currYearIndex--;
            if (currYearIndex < MinYear)
                currYearIndex = MaxYear;

            YearLabel.text = currYearIndex.ToString();
            yearValue.value = YearLabel.text;


            if (currYearIndex % 4 == 0)
                MaxDate = MaxDatesLeap[currMonthIndex - 1];
            else
                MaxDate = MaxDatesNonLeap[currMonthIndex - 1];
            if (currDateIndex > MaxDate)
                dateValue.value = MaxDate.ToString();
        }
    }


    public string getCurrentDate()
    {
        // Unpadded day-month-year, for example "5-3-2010" for 5 March 2010.
        return currDateIndex.ToString() + "-" + currMonthIndex.ToString() + "-" + currYearIndex.ToString();
    }

    public static string GetCurrentDate()
    {
        // Returns an empty string when no DateHandler has woken.
        if (instance != null)
            return instance.getCurrentDate();
        else
            return string.Empty;
    }

    public void OnDateChange()
    {
        // Clamps the day label only; the counters and the typed field are left as they are.
        if (int.Parse(DateLabel.text) > MaxDate)
        {
            DateLabel.text = MaxDate.ToString();
            return;
        }
    }
    

    public int getMonthIndex(string month)
    {
        // Returns the 1-based month number for an exact, case-sensitive match, and 0 when the name
        // is not in Months.
        for (int i = 0; i < DateHandler.Months.Length; i++)
            if (DateHandler.Months[i] == month)
                return i + 1;

        return 0;
    }

    public void UpdateObjects(UILabel _date, UILabel _month, UILabel _year, UIInput _dateInput, UIInput _yearInput)
    {
        // Rebinds to a new set of widgets and resets them to 1 Jan 2010, with matching counters
        // and MaxDate 31.
        DateLabel = _date;
        MonthLabel = _month;
        YearLabel = _year;

        dateValue = _dateInput;
        yearValue = _yearInput;

        dateValue.value = "1";
        yearValue.value = "2010";

        MonthLabel.text = "Jan";
        DateLabel.text = "1";
        YearLabel.text = "2010";
        currDateIndex = 1;
        currMonthIndex = 1;
        currYearIndex = 2010;
        MaxDate = 31;
        if (dateValue.onChange.Count == 0)
            dateValue.onChange.Add(new EventDelegate(OnDateInputChanged));

        if (yearValue.onChange.Count == 0)
            yearValue.onChange.Add(new EventDelegate(OnYearInputChanged));

        // The lowest year becomes 18 years before the current one, and the caret is looked up
        // under a fixed scene path.
        MinYear =  DateTime.Now.Year - 18;
        YearInputCaret = GameObject.Find("Home/AddChild/DOB/Year/InputCaret").GetComponent<UILabel>();
    }

}
