/*
 * Serializable pair of length values kept apart from Session's fields.
 */
using System;

[Serializable]
public class SessionAddendumV1 {
    public float textscriptLength;
    public float Audiolength;
}
