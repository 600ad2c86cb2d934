/*
 * Describes one HID device found by the enumerator: its name, its id and the /dev paths to read
 * from.
 */
namespace JalteTo.Intermec.Scanner
{
    public class HIDInputDevice
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string[] Ports { get; set; } = new string[0];

        public override string ToString()
        {
            return Name + " (" + Id + ") [ports:" + string.Join(",", Ports) + "]";
        }
    }
}
