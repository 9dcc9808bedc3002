public class network
{
}
