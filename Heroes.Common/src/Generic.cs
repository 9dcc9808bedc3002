/// <summary>
/// Void callback delegate types taking one argument or two.
/// </summary>
public delegate void GenericDelegate<TArg>(TArg arg);

/// <summary>
/// Shares the name and differs only by generic arity.
/// </summary>
public delegate void GenericDelegate<TArg1, TArg2>(TArg1 arg1, TArg2 arg2);
