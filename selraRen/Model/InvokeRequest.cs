/*
 * Invokes an action on a remote device after two local checks: the target element must be in the
 * device's cached application, and it must offer that action. If either check fails, an error is
 * logged and false is returned without sending any request. The action is encoded into a form and
 * sent through the server's Invoke call. The reply is read as a list of error forms, which are
 * logged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Framework.Serialization;
using selraRen.Communication;

namespace selraRen.Model
{
    internal static class InvokeRequest
    {
        public static async Task<bool> InvokeRemoteAction(this RemoteDevice controller, NeeAction toBeInvoked, Element target)
        {
            if (!HasElement(controller, target))
            {
                Log.Error($"");
                return false;
            }

            if (!HasAction(target, toBeInvoked))
            {
                Log.Error($"There is no such action on this element: {toBeInvoked}");
                return false;
            }

            SerializableForm notation = NotationOfAction.Action(SerializableForm.Make, toBeInvoked, target);
            Task<List<SerializableForm>> request = controller.Remote.Invoke(notation);
            List<SerializableForm> errors = await request;
            LogErrors(errors);

            // A null reply makes errors?.Count null, which is not equal to 0. So only a completed
            // request with an empty error list counts as success.
            return request.Status == TaskStatus.RanToCompletion && errors?.Count == 0;
        }

        private static void LogErrors(List<SerializableForm> errorsData)
        {
            if (!NotationOfError.ExtractErrors(errorsData, out NeeError[] errors))
            {
                return;
            }

            foreach (NeeError error in errors)
            {
                Log.NeeError(error);
            }
        }

        private static bool HasElement(RemoteDevice controller, Element questioned)
        {
            return controller.Cache.Application.Contains(questioned);
        }

        private static bool HasAction(Element target, NeeAction questioned)
        {
            return target.Actions().Contains(questioned);
        }
    }
}
