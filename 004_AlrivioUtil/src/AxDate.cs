/*
 * Stores a calendar date as separate year, month and day fields, with all three at zero meaning a
 * blank date. Dates compare by year, then month, then day, and are formatted through DateTime,
 * giving empty text when the fields do not form a valid date.
 */
using System;

namespace Alrivio.Util {
[Serializable]
public struct AxDate : IComparable {
    
    public Int16 Year;
    public byte Month;
    public byte Day;

    public AxDate(DateTime dt) {
        Year = (Int16)dt.Year;
        Month = (byte)dt.Month;
        Day = (byte)dt.Day;
    }

    public AxDate(Int16 year, byte month, byte day) {
        Year = year;
        Month = month;
        Day = day;
    }

    public DateTime ToDateTime() {
        if (IsBlank) {
            // A blank date maps to DateTime tick 0 instead of making the DateTime constructor
            // throw, so a blank formats as "0001-01-01".
            return new DateTime(0);
        }

        return new DateTime(Year, Month, Day);
    }

    public bool IsBlank {
        get {
            return (Year == 0 && Month == 0 && Day == 0);
        }
    }

    public int CompareTo(object obj) {
        if (!(obj is AxDate)) {
            // Null or any other type sorts before this date.
            return -1;
        }

        AxDate d2 = (AxDate)obj;

        int cmp = Year.CompareTo(d2.Year);
        if (cmp != 0) {
            return cmp;
        }

        cmp = Month.CompareTo(d2.Month);
        if (cmp != 0) {
            return cmp;
        }

        return Day.CompareTo(d2.Day);
    }

    public override string ToString() {
        string s;
        try {
            s = ToDateTime().ToString("yyyy-MM-dd");
        }
        catch {
            s = "";
        }
        return s;
    }

    public string ToString(string dateFormat) {
        string s;
        try {
            s = ToDateTime().ToString(dateFormat);
        }
        catch {
            s = "";
        }
        return s;
    }

}

}
