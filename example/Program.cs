// Prints the account number of each uin on the command line, asked of the stand-in for the chat
// service (stubs/ChatService.cs) holding the contacts in stubs/contacts.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using QuavaVo.QQ;
using QuavaVo.QQ.Stubs;

Dictionary<string, string> contacts = new Dictionary<string, string>();
foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "contacts.txt")))
{
    string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length == 2) contacts[parts[0]] = parts[1];
}
string token = GlobalConfig.rd.Next().ToString();
using ChatService service = new ChatService(token, contacts);
// What a caller holds after signing in: the session's vfwebqq, and a proxy that sends the
// service's address to the stand-in.
WebRequest.DefaultWebProxy = new WebProxy(service.Address);
GlobalConfig.vfwebqq = token;
foreach (string uin in args)
{
    Console.WriteLine(uin + " -> " + GlobalConfig.QQConvert(uin));
}
