/*
 * Turns error forms in device responses into NeeError objects and logs them. ValidateResponse is
 * the gate for a finished request: it fails on a faulted, cancelled or empty task, and also fails
 * if the result holds any ErrorData form, logging each one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Framework.Serialization;
using selraRen.Communication;

namespace selraRen.Model
{
    public class NeeError
    {
        public string Message { get; internal set; }
        public string ExceptionMessage { get; internal set; }
        public string StackTrace { get; internal set; }

        internal static bool ValidateResponse(Task<List<SerializableForm>> task)
        {
            // Faulted and cancelled states are tested before Result, because reading Result on
            // such a task throws.
            if (task.IsFaulted || task.IsCanceled || task.Result == null)
            {
                Log.Error("No response");
                return false;
            }

            if (task.Result.LogErrors())
            {
                return false;
            }

            return true;
        }
    }


    public static class NotationOfError
    {
        /// <summary>
        /// Message comes from data[0]; the exception text and stack trace are read only when the
        /// form carries a second and third value. A non-string value makes the cast throw, and the
        /// method returns false.
        /// </summary>
        public static bool ExtractError(this SerializableForm form, out NeeError extracted)
        {
            extracted = null;
            if (form.marker != DataMarker.ErrorData)
            {
                return false;
            }

            try
            {
                extracted = new NeeError();
                extracted.Message = (string) form.data[0];

                if (form.data.Length > 1)
                {
                    extracted.ExceptionMessage = (string) form.data[1];
                }

                if (form.data.Length > 2)
                {
                    extracted.StackTrace = (string) form.data[2];
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Forms that are not ErrorData are skipped; returns true when at least one error was
        /// found.
        /// </summary>
        public static bool ExtractErrors(this IEnumerable<SerializableForm> data, out NeeError[] extracted)
        {
            List<NeeError> found = new List<NeeError>();
            foreach (var item in data)
            {
                if (item.ExtractError(out NeeError error))
                {
                    found.Add(error);
                }
            }

            extracted = found.ToArray();

            return found.Count > 0;
        }

        public static bool LogErrors(this IEnumerable<SerializableForm> data)
        {
            if ( ! data.ExtractErrors(out NeeError[] extracted))
            {
                return false;
            }

            foreach (NeeError error in extracted)
            {
                Log.NeeError(error);
            }

            return true;
        }
    }
}
