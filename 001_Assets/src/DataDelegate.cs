using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Base class that can be inherited to provide exposed
/// "delegates" that act like classes.
/// </summary>
public abstract class DataDelegate
{
  /// <summary>
  /// An attribute that can be used to denote public methods that are valid
  /// dataDelegates.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public class ExposedDataDelegate : Attribute
  {
    private string name;

    /// <summary>
    /// Gets the name of the data delegate, as it would
    /// appear in the documentation.
    /// </summary>
    public string DelegateName
    {
      get { return name; }
    }

    /// <summary>
    /// Create a new ExposedDataDelegate attribute that will use the
    /// method's name as the delegate's name.
    /// </summary>
    public ExposedDataDelegate()
    {
      // A null name means GetExposedDataDelegates uses the method's own name.
      name = null;
    }

    /// <summary>
    /// Create a new ExposedDataDelegate attribute with the given name.
    /// </summary>
    /// <param name="name">The name of the exposed data delegate, as it would
    /// appear in the documentation.</param>
    public ExposedDataDelegate(string name)
    {
      this.name = name;
    }
  }

  private bool suspended;
  private Dictionary<string, MethodInfo> cachedExposedDelegates;

  /// <summary>
  /// Sets the <c>IsSuspended</c> flag to true, preventing receivers from receiving data updates.
  /// </summary>
  public void Suspend()
  {
    suspended = true;
  }

  /// <summary>
  /// Sets the <c>IsSuspended</c> flag to false, allowing receivers to start receiving data updates,
  /// if the DataDelegate's <c>Update</c> method is being called externally.
  /// </summary>
  public void Resume()
  {
    suspended = false;
  }

  /// <summary>
  /// Indicates whether receivers are processing data (false) or not (true).
  /// </summary>
  public bool IsSuspended
  {
    get { return suspended; }
  }

  /// <summary>
  /// Initialise the data delegates and their receivers.
  /// This method should call <c>CreateDataDelegate</c> with each exposed
  /// method that should be valid.
  /// Intended to be used for any initialisation during a Unity Awake call.
  /// </summary>
  public virtual void InitialiseDataDelegates()
  {
  }

  /// <summary>
  /// Update loops over this list instead of the dictionary, so every change to dataDelegates must
  /// be followed by a call to this method.
  /// </summary>
  private void UpdateDataProviderCache()
  {
    cachedDataProviders.Clear();
    cachedDataProviders.AddRange(dataDelegates.Values);
  }

  protected void CreateDataDelegateWithArgument<X, T>(string name, Func<X, T> dataWithArgs)
  {
    IDataProvider provider;
    if (!dataDelegates.TryGetValue(name, out provider))
    {
      provider = new DataProvider<X, T>(name, dataWithArgs, this);
      dataDelegates.Add(name, provider);
    }
    else
    {
      DataProvider<X, T> dataProvider = provider as DataProvider<X, T>;
      if (dataProvider == null)
      {
        dataDelegates[name] = new DataProvider<X, T>(name, dataWithArgs, this);
      }
      else
      {
        // When a delegate is redefined with the same type, its registered receivers and arguments
        // move to the new provider; if the type differs, they are dropped.
        dataDelegates[name] = new DataProvider<X, T>(name, dataWithArgs, this,
          dataProvider.Receivers, dataProvider.ReceiverArguments);
      }
    }

    UpdateDataProviderCache();
  }

  private void InternalCreateDataDelegate<X, T>(string name, Func<T> data, bool isStatic = false)
  {
    if (isStatic)
    {
      // A static value is read once, here, and the same value is given to every later update.
      T staticData = data();
      data = () => staticData;
    }

    IDataProvider provider;
    if (!dataDelegates.TryGetValue(name, out provider))
    {
      provider = new DataProvider<X, T>(name, data, this, isStatic);
      dataDelegates.Add(name, provider);
    }
    else
    {
      DataProvider<X, T> dataProvider = provider as DataProvider<X, T>;
      if (dataProvider == null)
      {
        dataDelegates[name] = new DataProvider<X, T>(name, data, this, isStatic);
      }
      else
      {
        dataDelegates[name] = new DataProvider<X, T>(name, data, this, isStatic,
          dataProvider.Receivers, dataProvider.ReceiverArguments);
      }
    }

    UpdateDataProviderCache();
  }

  /// <summary>
  /// Create a new data delegate, mapping a name to a <c>Func{T}</c> delegate.
  /// </summary>
  /// <typeparam name="T">The expected return type.</typeparam>
  /// <param name="name">The name of the data delegate.</param>
  /// <param name="data">The function that will be called to retrieve the delegate's data.</param>
  /// <param name="isStatic">Defines whether the delegate calls the <c>Func{T}</c>
  /// every time it is updated (false) or not (true).</param>
  protected void CreateDataDelegate<T>(string name, Func<T> data, bool isStatic = false)
  {
    InternalCreateDataDelegate<object, T>(name, data, isStatic);
  }

  /// <summary>
  /// Connect an <c>Action{T}</c> to the delegate with the given name.
  /// </summary>
  /// <typeparam name="T">The expected type of data to be sent to the given receiver.</typeparam>
  /// <param name="dataName">The name of the data delegate to connect to.</param>
  /// <param name="receiver">The receiving delegate that will receive the data.</param>
  public void RegisterDataReceiver<T>(string dataName, Action<T> receiver)
  {
    RegisterDataReceiver<object, T>(dataName, receiver);
  }

  /// <summary>
  /// Connect an <c>Action{T}</c> to the delegate with the given name.
  /// </summary>
  /// <typeparam name="T">The expected type of data to be sent to the given receiver.</typeparam>
  /// <param name="dataName">The name of the data delegate to connect to.</param>
  /// <param name="receiver">The receiving delegate that will receive the data.</param>
  /// <param name="argument">An optional argument to give to the data delegate.</param>
  public void RegisterDataReceiver<X, T>(string dataName, Action<T> receiver, X argument = default(X))
  {
    IDataProvider provider;
    if (!dataDelegates.TryGetValue(dataName, out provider))
    {
      // Registering before the delegate exists creates a placeholder that yields default(T); a
      // later Create call with matching types keeps this receiver.
      CreateDataDelegateWithArgument<X, T>(dataName, (X x) => default(T));
      provider = dataDelegates[dataName];
    }

    (provider as DataProvider<X, T>).AddReceiver(receiver, argument);
    UpdateDataProviderCache();
  }

  /// <summary>
  /// Trigger an update of all data delegates, sending the updated value
  /// to all receivers.
  /// </summary>
  public void Update()
  {
    if (suspended)
    {
      return;
    }

    // Allow the implementation to run optional PreUpdate logic.
    if (!PreUpdate())
    {
      return;
    }

    for (int i = 0; i < cachedDataProviders.Count; i++)
    {
      cachedDataProviders[i].Update();
    }
  }

  protected virtual bool PreUpdate()
  {
    return true;
  }

  /// <summary>
  /// Trigger an update of the data delegate with the given name, sending the updated value
  /// to all of its receivers.
  /// </summary>
  /// <param name="name"></param>
  public void UpdateReceiver(string name)
  {
    if (suspended)
    {
      return;
    }

    IDataProvider getter;
    if (dataDelegates.TryGetValue(name, out getter))
    {
      getter.Update();
    }
  }

  /// <summary>
  /// Get all data delegates that have been exposed by this instance (via the
  /// use of the <c>ExposedDataDelegate</c> attribute).
  /// </summary>
  /// <returns>A dictionary of <c>MethodInfo</c> instances, keyed by their
  /// exposed delegate's  name.</returns>
  public Dictionary<string, MethodInfo> GetExposedDataDelegates()
  {
    // Inherited public and private instance methods are scanned; those without a return value are
    // skipped.
    MethodInfo[] allMethods = GetType().GetMethods(
        BindingFlags.Public | BindingFlags.NonPublic |
        BindingFlags.Instance);
    Dictionary<string, MethodInfo> exposedMethods = 
        new Dictionary<string, MethodInfo>(32, StringComparer.Ordinal);
      
    for (int i = 0; i < allMethods.Length; i++)
    {
      MethodInfo method = allMethods[i];
      // Skip any void methods.
      if (method.ReturnType == typeof(void))
      {
        continue;
      }

      object[] attrs = method.GetCustomAttributes(
          typeof(ExposedDataDelegate), false);
      if (attrs.Length == 0)
      {
        continue;
      }

      ExposedDataDelegate exposedAttribute = attrs[0] as ExposedDataDelegate;
      string methodName = method.Name;
      if (!string.IsNullOrEmpty(exposedAttribute.DelegateName))
      {
        methodName = exposedAttribute.DelegateName;
      }
      // Two methods exposed under the same name make Add throw.
      exposedMethods.Add(methodName, method);
    }
    return exposedMethods;
  }

  /// <summary>
  /// Attempts to gets the type of the data delegate output with the
  /// given name.
  /// </summary>
  /// <param name="name">The name of the data delegate.</param>
  /// <param name="dataType">The type of data that the delegate provides.</param>
  /// <returns>True if the type could be determined, false otherwise.</returns>
  public bool GetTypeForDelegate(string name, out Type dataType)
  {
    IDataProvider provider;
    if (dataDelegates.TryGetValue(name, out provider))
    {
      dataType = provider.ValueType;
      return true;
    }

    // Try the cached exposed delegates, if this is an external one.
    cachedExposedDelegates = new Dictionary<string, MethodInfo>(
        GetExposedDataDelegates(), StringComparer.Ordinal);
    if (cachedExposedDelegates.ContainsKey(name))
    {
      dataType = cachedExposedDelegates[name].ReturnType;
      return true;
    }

    dataType = null;
    return false;
  }

  /// <summary>
  /// Attempts to gets the type of the argument to the data delegate with the
  /// given name.
  /// </summary>
  /// <param name="name">The name of the data delegate.</param>
  /// <param name="dataType">The type of the data delegate's argument.</param>
  /// <returns>True if the type could be determined, false otherwise.</returns>
  public bool GetArgumentTypeForDelegate(string name, out Type dataType)
  {
    IDataProvider provider;
    if (dataDelegates.TryGetValue(name, out provider))
    {
      dataType = provider.ArgumentType;
      return true;
    }

    // Try the cached exposed delegates, if this is an external one.
    cachedExposedDelegates = new Dictionary<string, MethodInfo>(
        GetExposedDataDelegates(), StringComparer.Ordinal);
    if (cachedExposedDelegates.ContainsKey(name) &&
        cachedExposedDelegates[name].GetParameters().Length > 0)
    {
      dataType = cachedExposedDelegates[name].GetParameters()[0].ParameterType;
      return true;
    }

    dataType = null;
    return false;
  }

  /// <summary>
  /// Register all exposed data delegates with this instance using
  /// reflection.
  /// </summary>
  public void RegisterExternalDelegates()
  {
    Dictionary<string, MethodInfo> exposedDataDelegates =
        GetExposedDataDelegates();

    // These lookups search the runtime type without BindingFlags.DeclaredOnly, so they find the
    // protected base methods; CreateDataDelegateWithArgument has one overload, and
    // CreateDataDelegate must stay unique too.
    var createDataDelegateMethod = GetType().GetMethod(
        "CreateDataDelegate", BindingFlags.Instance | BindingFlags.NonPublic);
    var createDataDelegateWithArgsMethod = GetType().GetMethod(
        "CreateDataDelegateWithArgument", BindingFlags.Instance | BindingFlags.NonPublic);

    var funcType       = typeof(Func<>);
    var funcArgType    = typeof(Func<,>);
    var refFunctionType    = funcType;
    var refCreateDataDelegateMethod = createDataDelegateMethod;

    foreach (var kvp in exposedDataDelegates)
    {
      string name = kvp.Key;
      MethodInfo method = kvp.Value;
      Type returnType = method.ReturnType;

      // Only the first parameter is used; a method with more parameters fails when the Func<,>
      // delegate is bound.
      bool takesArgument = method.GetParameters().Length != 0;
      
      Type[] typeParameters;
      if (takesArgument)
      {
        refFunctionType = funcArgType;
        refCreateDataDelegateMethod = createDataDelegateWithArgsMethod;
        typeParameters = new Type[]
        {
          method.GetParameters()[0].ParameterType,
          returnType
        };
      }
      else
      {
        refFunctionType = funcType;
        refCreateDataDelegateMethod = createDataDelegateMethod;
        typeParameters = new Type[]
        {
          returnType
        };
      }

      // The delegate is bound by name on this instance, so overloads with the same name can bind
      // the wrong one.
      var generator                     = Delegate.CreateDelegate(refFunctionType.MakeGenericType(typeParameters), this, method.Name);
      MethodInfo permittedSubstitution  = refCreateDataDelegateMethod.MakeGenericMethod(typeParameters);
      
      if (takesArgument)
      {
        permittedSubstitution.Invoke(this, new object[] {name, generator});
      }
      else
      {
        // The exposed method is called on every update, never cached as a static value.
        permittedSubstitution.Invoke(this, new object[] {name, generator, false});
      }
    }
  }

  private Dictionary<string, IDataProvider> dataDelegates =
    new Dictionary<string, IDataProvider>(StringComparer.Ordinal);

  private List<IDataProvider> cachedDataProviders = new List<IDataProvider>(32);

  public class DataProvider<X, T> : IDataProvider
  {
    private readonly string name;
    private readonly Func<T> data;
    private readonly Func<X, T> dataWithArguments;
    private readonly bool isStaticData;
    private readonly T staticData;

    public List<Action<T>> Receivers
    {
      get { return receivers; }
    }

    public List<X> ReceiverArguments
    {
      get { return receiverArguments; }
    }

    private readonly List<Action<T>> receivers;
    private readonly List<X> receiverArguments;
    private readonly DataDelegate dataDelegateSource;

    private readonly bool takesArgument;

    public DataProvider(string delegateName, Func<T> dataProvider, DataDelegate sourceDataDelegate,
      bool isStatic = false, List<Action<T>> receiverList = null, List<X> receiverArgs = null)
    {
      name = delegateName;
      data = dataProvider;
      dataWithArguments = null;
      takesArgument = false;
      dataDelegateSource = sourceDataDelegate;
      isStaticData = isStatic;
      if (isStatic)
      {
        staticData = data();
      }
      if (receiverList == null)
      {
        receivers = new List<Action<T>>();
      }
      else
      {
        receivers = receiverList;
      }

      if (receiverArgs == null)
      {
        receiverArguments = new List<X>();
      }
      else
      {
        receiverArguments = receiverArgs;
      }
    }

    public DataProvider(string delegateName, Func<X, T> dataProvider, DataDelegate sourceDataDelegate, 
      List<Action<T>> receiverList = null, List<X> receiverArgs = null)
    {
      name = delegateName;
      // Without an argument, the function is called with default(X).
      data = () => dataProvider(default(X));
      dataWithArguments = dataProvider;
      takesArgument = dataProvider != null;
      dataDelegateSource = sourceDataDelegate;
      if (receiverList == null)
      {
        receivers = new List<Action<T>>();
      }
      else
      {
        receivers = receiverList;
      }

      if (receiverArgs == null)
      {
        receiverArguments = new List<X>();
      }
      else
      {
        receiverArguments = receiverArgs;
      }
    }

    public void AddReceiver(Action<T> receiver, X argument = default(X))
    {
      receivers.Add(receiver);
      receiverArguments.Add(argument);
    }

    void IDataProvider.Update()
    {
      T value = default(T);
      // For argument delegates, staticData is never assigned, so value stays default(T); receivers
      // get their own result below.
      if (takesArgument || isStaticData)
      {
        value = staticData;
      }
      else
      {
        try
        {
          value = data();
        }
        catch (Exception e)
        {
          Debug.LogError("Data delegate \"" + dataDelegateSource.GetType().Name + 
            "\" value for \"" + name + "\" of type \"" + typeof(T).Name + "\" failed with error: " + e);
        }
      }

      for (int i = 0; i < receivers.Count; i++)
      {
        try
        {
          if (takesArgument && (i < receiverArguments.Count))
          {
            X argument = receiverArguments[i];
            // A receiver whose stored argument is null gets no update on any pass.
            if (argument != null)
            {
              receivers[i](dataWithArguments(argument));
            }
          }
          else
          {
            receivers[i](value);
          }
        }
        catch (Exception e)
        {
          Debug.LogError("Data delegate \"" + dataDelegateSource.GetType().Name + 
            "\" receiver for \"" + name + "\" of type \"" + 
            typeof(T).Name + "\" failed with error: " + e);
        }
      }
    }

    Type IDataProvider.ValueType
    {
      get { return typeof(T); }
    }

    Type IDataProvider.ArgumentType
    {
      get { return typeof(X); }
    }

    bool IDataProvider.TakesArgument
    {
      get { return takesArgument; }
    }
  }

  /// <summary>
  /// More type safe alternative to using delegates, when the
  /// data delegates are being stored in classes.
  /// </summary>
  public interface IDataProvider
  {
    void Update();

    Type ValueType { get; }

    Type ArgumentType { get; }
    bool TakesArgument { get; }
  }
}
