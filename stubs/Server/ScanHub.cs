// Stand-in for the paired web page's hub: each call the app makes is recorded for its session
// token and written to the output as one line, so a run shows what the web page was told.
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.SignalR;

namespace GalveTro.Server
{
    public class ScanHub : Hub
    {
        readonly State _state;

        public ScanHub(State state) => _state = state;

        void Record(string token, string call)
        {
            lock (_state)
            {
                if (!_state.HubCalls.TryGetValue(token, out var calls))
                    _state.HubCalls[token] = calls = new List<string>();
                calls.Add(call);
            }
            Console.WriteLine($"Hub {token}: {call}");
        }

        public void Navigate(string token, string action, string parameter) => Record(token, $"Navigate({action}, {parameter})");

        public void Reload(string token) => Record(token, "Reload()");

        public void SelectTab(string token, string name, string index) => Record(token, $"SelectTab({name}, {index})");

        public void EditGridItem(string token, string name, string index) => Record(token, $"EditGridItem({name}, {index})");

        public void RefreshGrid(string token, string name) => Record(token, $"RefreshGrid({name})");

        public void CloseDialog(string token, string name) => Record(token, $"CloseDialog({name})");
    }
}
