namespace AlbeVio
{
	using System.EnterpriseServices;
	
	public partial class Data : IData
    {
	}
}
