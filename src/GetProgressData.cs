/*
 * Saved-progress request carrying only the Facebook token and the device identifier.
 */
using UnityEngine;

public class GetProgressData : RequestData {
	public GetProgressData() {
	}
    
    protected override void PrepareData() {
        this["fb_token"] =     FacebookManager.Instance.AuthToken;
        this["device_id"] =    SystemInfo.deviceUniqueIdentifier;
    }	
}
