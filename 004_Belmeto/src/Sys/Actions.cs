using System;
using System.Linq.Expressions;

namespace Belmeto.Sys {

    /// <summary>
    /// Represents the method that defines a set of criterias and supports cancel when an abstract "condition" is encountered
    /// </summary>
    /// <typeparam name="T1">An expression argument</typeparam>
    /// <typeparam name="TResult"></typeparam>
    /// <param name="input">first argument</param>
    /// <param name="cancel">flag to break the running criteria</param>
    /// <returns></returns>
    public delegate TResult CancelableFunc<in T1, out TResult>(T1 input, out Boolean cancel);

    /// <summary>
    /// Represents the method that defines a set of criterias and supports cancel when an abstract "condition" is encountered
    /// </summary>
    /// <typeparam name="T1">First expression argument</typeparam>
    /// <typeparam name="T2">Second expression argument</typeparam>
    /// <typeparam name="TResult"></typeparam>
    /// <param name="input1">first argument</param>
    /// <param name="input2">second argument</param>
    /// <param name="cancel">flag to break the running criteria</param>
    /// <returns></returns>
    public delegate TResult CancelableFunc<in T1, in T2, out TResult>(T1 input1, T2 input2, out Boolean cancel);

    /// <summary>
    /// Represents the method that defines a set of criterias and supports cancel when an abstract "condition" is encountered
    /// </summary>
    /// <typeparam name="T1">First expression argument</typeparam>
    /// <typeparam name="T2">Second expression argument</typeparam>
    /// <typeparam name="T3">Third expression argument</typeparam>
    /// <typeparam name="TResult"></typeparam>
    /// <param name="input1">first argument</param>
    /// <param name="input2">second argument</param>
    /// <param name="input3">Third argument</param>
    /// <param name="cancel">flag to break the running criteria</param>
    /// <returns></returns>
    public delegate TResult CancelableFunc<in T1, in T2, in T3, out TResult>(T1 input1, T2 input2, T3 input3, out Boolean cancel);
}
