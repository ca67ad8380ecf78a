/*
 * Shows an invitation, with an optional callback that defaults to null.
 */
using System;

namespace Script.Services
{
    public interface INPSService
    {
        void ShowInvitation(Action callback = null);
    }
}
