/*
 * Holds one four-function calculation in static fields, so the whole app shares a single live
 * calculation until reset clears it. input appends keystrokes to display, and in_OP turns the
 * display into the first operand X or the second operand Y. Once both hold numbers, solve applies
 * the pending operator and writes the result, rounded to four places, into X and display. editmode
 * false means the next digit starts a new number instead of extending the shown one. init loads an
 * amount as X with "=" pending and returns it with two decimals.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace torroFen
{
    public static class calc
    {
        static public string display = "";

        private static double X; 
        /// <summary>
        /// NaN means no second operand has been entered. X defaults to 0 until reset sets it to
        /// NaN.
        /// </summary>
        private static double Y = double.NaN;
        private static string op = "";
        private static bool editmode = true;


        static public void reset()
        {
            X = double.NaN;
            Y = double.NaN;
            display="";
            op="";
            editmode=true;
        }

        static public string input(int digit)
        {
            // Clears the display when a digit follows an operator, or follows "=" whatever the
            // edit mode.
            if (op != "" && !editmode || op=="=")
            {
                display = "";
                if (op == "=") op = "";
            }

            editmode = true;
            // A negative digit means the decimal separator key. A number takes one separator, and
            // one typed first gets a leading 0, so the display always converts.
            if (digit < 0)
            {
                if (!display.Contains(Global.dot)) display += (display == "" ? "0" : "") + Global.dot;   
            }else
                display += digit.ToString();
            
            return display;
        }

        static public string init(string num)
        {            
            display = num;
            editmode = false;
            in_OP("=");
            
            // Double.Parse uses the current culture, so num must be formatted in it.
            return String.Format("{0:0.00}", Double.Parse(display));
        }

        static public string in_OP(string _op)
        {            
            if (display == "") return display;
            // After "=" the display holds a new X (the result, or an amount init loads), not a
            // second operand.
            if (op == "" || op == "=")
                X = Convert.ToDouble(display); 
            else
                Y = Convert.ToDouble(display);

            // Double.CompareTo treats NaN as equal to NaN, so this runs solve only when both
            // operands hold numbers. For 2 + 3 then "=": X=2 and op "+", then Y=3, solve sets X=5
            // and display "5", and op becomes "=".
            if (Y.CompareTo(double.NaN) != 0 && X.CompareTo(double.NaN)!= 0)
            {
                solve();            
            }

            op = _op;
            editmode = false;
            return display;
        }

        static private void solve()
        {            
            switch (op)
            {
                case ("+"): { X += Y;  } break;
                case ("-"): { X -= Y;  } break;
                case ("*"): { X *= Y;  } break;
                case ("/"): { X /= Y;  } break;
            }            
            Y = double.NaN;
            op = "";
            // For example, 1 / 3 leaves 0.3333 in X and display.
            X = Math.Round(X, 4);
            display = X.ToString();
        }

      
    }
}
