/*
 * Defines the versions data contract, a software version record that DataContractJsonSerializer
 * maps to and from JSON.
 */
using System.Runtime.Serialization;
namespace ChargeMaster
{
    [DataContract]
    public class versions
    {
        /// <summary>
        /// IsRequired makes deserialization throw when id is absent, and the Order values fix
        /// member order in written JSON.
        /// </summary>
        [DataMember(Order = 0, IsRequired = true)]
        /// <summary>
		///id有重复时请索取appid分配表
		/// </summary>
		public int id { get; set; }

        [DataMember(Order = 1)]
        /// <summary>
		///当前版本号 x.xx
		/// </summary>
		public string version { get; set; }
        [DataMember(Order = 2)]
        /// <summary>
		///备注 开发内部可参考的信息
		/// </summary>
		public string memo { get; set; }
        [DataMember(Order = 3)]
        /// <summary>
		///终端下载地址 
		/// </summary>
		public string download_url { get; set; }
	}
}
