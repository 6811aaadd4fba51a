using System.IO.Ports;
using System.Windows.Forms;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.Remoting.Messaging;

namespace Bootloader
{
    public delegate void dUpdate(string str);
}
