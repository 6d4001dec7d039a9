namespace Solbetec.Data
{
    public static class Data
    {
        /// <summary>
        /// If this DataAttribute is present in the DataNode that is returned by Discovery Method Enumeration, it must point to a Config node.
        /// The semantic is in the way: The config node is where the Discovery Method will be evaluated:
        /// So if dm_ProvisioningMethods are present in Node "\\Devices\\MyDevice\\SIP" and SIP has ParentSname="MyDevice" 
        /// then the DataNode "\\Devices\\MyDevice\\SIP" will be visited by the DP.execute and the method MyReturned.execute will be called.
        /// 
        /// So this attribute defines, that the execute function will be called one more level above the DataNode holding the Discovery Method items.
        /// </summary>
        public const string ParentConfigDataAttributeName = "parentconfig";

    }
}
