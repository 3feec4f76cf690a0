/*
 * Transcode validator that accepts every combination of video and audio track statuses, so
 * transcoding always proceeds.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Java.Lang;
using Android.Views;
using OtaliaStudios.TranscoderLib.Validator;
using OtaliaStudios.TranscoderLib.Engine;

public class Validator : Java.Lang.Object, IValidator
    {
        public bool Validate(TrackStatus videoStatus, TrackStatus audioStatus)
        {
            return true;
        }
    }
