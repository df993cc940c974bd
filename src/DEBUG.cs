/*
 * Declares a static ShowMessage(string) hook whose call leaves all state unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Renmenia
{
    public static class DEBUG
    {
        public static void ShowMessage(String s)
        {
        }
    }
}
