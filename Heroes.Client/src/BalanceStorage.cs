/*
 * Stores balance data containers as JSON in the "balance" bundle through JsonAsset, saving by name
 * and loading by name and runtime type.
 */
using UnityEngine;
using Heroes.Common.Balance;
using System;

public class BalanceStorage: IBalanceStorage
{
  #region IBalanceStorage implementation
  public void Save (string name, IBalanceDataContainer data)
  {
    JsonAsset.SaveToBundle<IBalanceDataContainer>("balance", name, data);
  }

  public IBalanceDataContainer Load (string name, Type type)
  {
    // The loaded object is cast to the container interface.
    return (IBalanceDataContainer)JsonAsset.LoadFromBundle ("balance", name, type);
  }
  #endregion
}
