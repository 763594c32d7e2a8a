/*
 * Direction of a message; OUT makes ItemViewModel show the sender as the user.
 */
namespace SMSAssistant.Model
{
    public enum Category
    {
        IN, OUT
    }
}
