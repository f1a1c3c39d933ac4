/*
 * Batches prop update requests so each prop is updated at most once per frame. RequestUpdate
 * queues props, and Update swaps the two lists before running them, so requests made during the
 * loop are kept for the next frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropsManager : MonoBehaviour
{
    public static PropsManager Instance;

    List<Prop> mNewPropsToUpdate;
    List<Prop> mPropsToUpdate;

    private void Awake()
    {
        Instance = this;
        mNewPropsToUpdate = new List<Prop>();
        mPropsToUpdate = new List<Prop>();
    }

    private void Update()
    {
        var temp = mPropsToUpdate;
        mPropsToUpdate = mNewPropsToUpdate;
        mNewPropsToUpdate = temp;
        // After the swap this is the list that was just processed, so clearing it readies it for
        // new requests.
        mNewPropsToUpdate.Clear();

        foreach (Prop item in mPropsToUpdate)
        {
            // The flag is reset before the call so that UpdateOnRequest can queue the prop again.
            item.HavePendingUpdateRequest = false;

            // it can be null because some prop update request registers a destruction
            // so last update request cause null reference exception
            if (item != null && item.gameObject != null && item.gameObject.activeInHierarchy && item.enabled)
            {
                item.UpdateOnRequest();
            }
        }
    }

    public void RequestUpdate(Prop prop)
    {
        // A second request before the next Update adds nothing.
        if (prop.HavePendingUpdateRequest == false)
        {
            prop.HavePendingUpdateRequest = true;
            mNewPropsToUpdate.Add(prop);
        }
    }
}
