namespace Belmeto.Helper {

    /// <summary>
    /// Represents an action that can be executed with an object parameter
    /// </summary>
    public interface IExecuteWithObject {

        /// <summary>
        /// Target of the action
        /// </summary>
        object Target { get; }

        /// <summary>
        /// Execute the action with the given parameter
        /// </summary>
        /// <param name="parameter"></param>
        void ExecuteWithObject(object parameter);

        /// <summary>
        /// Mark the action for deletion
        /// </summary>
        void MarkForDeletion();
    }

    /// <summary>
    /// Represents a function that can be executed with an object parameter and returns a result
    /// </summary>
    public interface IExecuteWithObjectAndResult {

        /// <summary>
        /// Execute the function with the given parameter
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        object ExecuteWithObject(object parameter);
    }
}
