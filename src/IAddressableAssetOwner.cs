/*
 * Asset-keyed owners that append their addressable asset references to a list the caller supplies.
 */
using System.Collections.Generic;
using UnityEngine.AddressableAssets;

public interface IAddressableAssetOwner : IAssetKey
{
	void GetAddressableAssets(List<AssetReference> addressableAssets);
}
