/*
 * Plain value pair of a string key and a float value.
 */
namespace EVDELIA
{
    public struct KeyValue
    {
        public string key;
        public float val;
    }
}
