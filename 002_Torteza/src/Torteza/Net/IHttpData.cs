/*
 * Describes an HTTP request's progress and result: a done flag, progress, status, error text, the
 * body as bytes or text, an image, the URL and IsOverrideSession.
 */
using System;
using UnityEngine;

namespace Torteza.Net
{
    public interface IHttpData
    {
        bool IsDone { get; }
        int Progress { get; }
        HttpStatus Status { get; }
        string ErrorString { get; }
        byte[] Bytes { get; }
        string Text { get; }

        Texture2D Image { get; set; }

        string Url { get; }

        bool IsOverrideSession { get; set; }
    }

}
