/*
 * The Android application object, which starts MvvmCross with Setup and the core App; Android
 * creates it through the JNI constructor.
 */
using System;
using Android.App;
using Android.Runtime;
using DeliveryPlus.Core;
using MvvmCross.Platforms.Android.Views;

namespace DeliveryPlus.Droid
{
    [Application]
    public class MainApplication : MvxAndroidApplication<Setup, App>
    {
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
