/*
 * Holds one unit of work for TaskSerializer: either a plain action, or an action together with its
 * argument. It also carries a ProcessRequired flag, which the serializer reads to decide whether
 * the item may be dropped when its queue is full.
 */
using log4net;
using System;

namespace Belmeto.Threading.Tasks
{
    public class ActionInfo<T>
    {
        private static readonly ILog Log = LogManager.GetLogger(nameof(ActionInfo<T>));

        public ActionInfo(Action<T> parameterizedAction, T param)
        {
            if (parameterizedAction == null)
                throw new ArgumentNullException(nameof(parameterizedAction));

            ParameterizedAction = parameterizedAction;
            Param = param;
        }

        public ActionInfo(Action action)
        {
            Action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public Action Action { get; }
        public T Param { get; }

        public Action<T> ParameterizedAction { get; }

        public bool ProcessRequired { get; set; }

        public void Invoke()
        {
            // The plain action takes precedence. Each constructor rejects a null delegate, so an
            // instance built through them always has one of the two set.
            if (Action != null)
            {
                Action.Invoke();
                return;
            }

            if (ParameterizedAction != null)
            {
                ParameterizedAction.Invoke(Param);
                return;
            }

            throw new ArgumentOutOfRangeException();
        }
    }
}
