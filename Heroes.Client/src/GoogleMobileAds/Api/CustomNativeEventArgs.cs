/*
 * Event data that hands one custom native template ad to its handlers.
 */
using System;

namespace GoogleMobileAds.Api
{
    using UnityEngine;
    public class CustomNativeEventArgs : EventArgs
    {

        public CustomNativeEventArgs(){}
        public CustomNativeTemplateAd nativeAd { get; set; }

    }
}
