// Stand-in for the H5 toolchain's H5.Core.es5.Date: wraps a JS Date.
using System;

namespace H5.Core
{
    public static partial class es5
    {
        public partial class Date : JSWrapper
        {
            public Date() : base(Interop.New("Date")) { }
            public Date(double value) : base(Interop.New("Date", value)) { }
            public Date(string value) : base(Interop.New("Date", value)) { }
            public Date(double year, double month, double date = 1, double hours = 0, double minutes = 0, double seconds = 0, double ms = 0)
                : base(Interop.New("Date", year, month, date, hours, minutes, seconds, ms)) { }

            public static double now() => Interop.Call<double>(Interop.Get<System.Runtime.InteropServices.JavaScript.JSObject>(Interop.Global, "Date"), "now");
            public static double parse(string s) => Interop.Call<double>(Interop.Get<System.Runtime.InteropServices.JavaScript.JSObject>(Interop.Global, "Date"), "parse", s);

            public double getTime() => Call<double>("getTime");
            public double valueOf() => Call<double>("valueOf");
            public double getFullYear() => Call<double>("getFullYear");
            public double getMonth() => Call<double>("getMonth");
            public double getDate() => Call<double>("getDate");
            public double getDay() => Call<double>("getDay");
            public double getHours() => Call<double>("getHours");
            public double getMinutes() => Call<double>("getMinutes");
            public double getSeconds() => Call<double>("getSeconds");
            public double getMilliseconds() => Call<double>("getMilliseconds");
            public double getUTCFullYear() => Call<double>("getUTCFullYear");
            public double getUTCMonth() => Call<double>("getUTCMonth");
            public double getUTCDate() => Call<double>("getUTCDate");
            public double getUTCHours() => Call<double>("getUTCHours");
            public double getUTCMinutes() => Call<double>("getUTCMinutes");
            public double getTimezoneOffset() => Call<double>("getTimezoneOffset");
            public double setTime(double time) => Call<double>("setTime", time);
            public double setFullYear(double year) => Call<double>("setFullYear", year);
            public double setMonth(double month) => Call<double>("setMonth", month);
            public double setDate(double date) => Call<double>("setDate", date);
            public double setHours(double hours) => Call<double>("setHours", hours);
            /// <summary>
            /// When only hours and minutes are given, this stub still sends 0 for seconds and
            /// milliseconds, so both are reset to 0. A JS Date's setHours(h, m) leaves the current
            /// seconds and milliseconds as they are. For example, on 10:20:45.500, setHours(11, 5)
            /// gives 11:05:00.000 here but 11:05:45.500 in JS.
            /// </summary>
            public double setHours(double hours, double min, double sec = 0, double ms = 0) => Call<double>("setHours", hours, min, sec, ms);
            public double setMinutes(double min) => Call<double>("setMinutes", min);
            public double setSeconds(double sec) => Call<double>("setSeconds", sec);
            public string toISOString() => Call<string>("toISOString");
            public string toDateString() => Call<string>("toDateString");
            public string toTimeString() => Call<string>("toTimeString");
            public string toLocaleDateString() => Call<string>("toLocaleDateString");
            public string toLocaleDateString(string locales) => Call<string>("toLocaleDateString", locales);
            public string toLocaleDateString(string locales, Intl.DateTimeFormatOptions options) => Call<string>("toLocaleDateString", locales, options);
            public string toLocaleDateString(string[] locales, Intl.DateTimeFormatOptions options) => Call<string>("toLocaleDateString", locales, options);
            public string toLocaleTimeString() => Call<string>("toLocaleTimeString");
            public string toLocaleTimeString(string locales) => Call<string>("toLocaleTimeString", locales);
            public string toLocaleTimeString(string locales, Intl.DateTimeFormatOptions options) => Call<string>("toLocaleTimeString", locales, options);
            public string toLocaleTimeString(string[] locales, Intl.DateTimeFormatOptions options) => Call<string>("toLocaleTimeString", locales, options);
            public string toLocaleString() => Call<string>("toLocaleString");
            public string toLocaleString(string locales, Intl.DateTimeFormatOptions options) => Call<string>("toLocaleString", locales, options);
            public override string ToString() => Call<string>("toString");
        }
    }
}
