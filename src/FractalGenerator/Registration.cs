/*
 * Validates and decodes 14-character registration keys. Eight key characters are hashed with SHA-1
 * and matched against a fixed table of hash strings. The other six characters are mapped through
 * an alphabet split into four groups to produce a day, month and year. The constructor builds
 * those groups, and both Get0To3 and Get0To9 depend on them.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace FractalGenerator
{
	internal class Registration
	{
		/// <summary>
		/// Each entry has 20 dash-separated decimal numbers, the same shape GetHashCode produces
		/// from a 20-byte SHA-1 digest.
		/// </summary>
		private string[] uf_codes = new string[]{"23-131-155-46-176-250-51-213-112-10-38-23-53-41-200-84-159-58-144-51", "189-78-93-82-243-212-126-158-138-114-239-160-229-28-2-81-136-249-155-230", "166-66-184-51-234-103-226-13-141-72-145-152-128-113-246-97-132-40-105-119", "188-59-51-243-32-111-103-18-190-45-231-228-57-129-218-86-211-117-24-251", "38-43-63-124-188-0-129-241-184-172-230-190-209-4-31-185-9-160-163-94", "217-237-4-137-181-92-48-157-128-28-108-211-12-164-194-73-127-231-183-178", "228-188-124-20-189-17-158-138-249-61-170-34-44-89-9-142-158-233-42-29", "202-155-183-62-173-178-51-3-40-24-225-130-123-206-232-29-240-93-11-71", "17-24-217-0-26-212-249-81-64-230-77-237-250-186-132-216-192-207-63-11", "74-178-116-174-121-106-173-208-206-36-102-233-116-60-52-162-231-159-83-56", "201-9-153-164-172-160-229-58-255-100-156-179-22-28-19-101-12-167-133-17", "27-78-191-98-83-216-167-204-0-254-12-141-227-159-231-248-105-205-91-106", "89-235-76-105-127-238-89-206-238-43-48-7-52-138-192-144-216-176-143-47", "131-205-51-35-92-123-58-191-48-176-59-27-158-217-215-181-37-44-171-140", "244-86-245-167-0-90-241-214-125-222-116-35-0-40-167-160-237-190-172-59", "81-166-167-45-153-229-167-188-152-190-15-48-99-127-124-7-114-74-193-119", "86-157-148-110-174-251-15-23-137-116-109-196-171-238-4-156-80-25-250-72", "62-204-246-54-14-184-243-32-148-247-101-105-225-185-71-174-187-126-142-181", "115-33-120-250-70-27-82-106-81-12-14-89-193-199-165-61-235-175-193-227", "218-210-47-15-128-33-131-35-143-95-205-156-174-240-59-159-126-231-190-226", "76-77-121-66-76-234-11-148-30-23-30-214-161-77-229-154-210-214-92-249", "237-221-211-219-245-64-54-30-113-229-230-124-117-157-29-56-250-29-208-236", "246-155-158-107-108-156-98-230-214-222-212-2-107-203-130-233-234-242-107-60", "79-149-204-196-239-23-186-243-211-103-189-234-224-170-194-8-246-11-249-199", "209-165-22-108-198-39-71-163-34-88-67-130-78-66-185-174-42-195-195-92", "36-22-4-89-69-150-248-87-66-59-92-91-117-153-191-16-41-97-33-66", "249-254-66-217-233-143-3-132-135-0-5-210-211-242-245-30-145-66-29-134", "35-253-81-51-67-165-248-217-88-244-173-229-47-163-184-123-103-172-120-82", "126-5-15-147-68-142-194-37-47-31-190-171-216-54-140-178-253-9-142-149", "72-25-115-50-234-236-220-112-137-95-77-230-37-185-120-254-171-237-89-9", "180-118-232-80-71-225-70-7-248-161-254-30-154-90-43-53-227-126-53-64", "186-119-128-114-230-109-78-238-176-118-88-8-166-146-214-196-252-11-245-147", "117-87-82-109-78-59-129-80-0-44-54-76-141-33-78-102-69-31-228-152", "33-33-120-234-225-200-130-20-125-15-101-163-182-113-209-126-169-43-149-138", "157-35-103-215-102-156-142-45-123-201-87-22-130-137-192-73-186-176-90-157", "182-144-35-249-102-28-230-159-35-105-208-207-105-70-151-14-65-218-209-217", "89-238-96-78-222-173-134-60-38-84-111-181-197-105-224-125-251-169-112-170", "218-217-13-117-30-14-224-179-200-141-67-77-90-128-10-108-148-187-77-106", "188-74-164-181-191-28-87-130-9-98-4-214-251-110-213-104-94-41-76-220", "225-30-27-136-143-243-114-204-1-185-180-208-149-248-228-98-87-159-223-117", "138-131-204-112-68-89-59-100-88-48-235-75-144-53-194-184-68-87-107-248", "0-17-83-149-125-226-53-150-238-178-214-106-21-1-197-232-26-4-209-188", "72-222-69-27-64-26-28-149-124-75-146-65-117-28-238-202-220-179-90-94", "118-14-62-156-165-147-208-116-178-150-204-56-215-104-89-230-114-196-61-216", "94-115-146-142-53-157-109-38-53-243-100-112-2-109-237-94-54-114-166-4", "84-221-180-213-14-231-6-123-194-222-117-149-151-221-139-20-185-199-66-240", "111-249-136-224-234-138-194-210-117-70-206-98-143-7-100-6-87-140-16-138", "220-169-203-102-138-118-61-47-23-98-4-78-18-158-210-177-196-1-233-183", "164-7-233-67-125-49-4-142-33-22-150-186-210-93-199-224-73-164-138-212", "65-167-200-1-205-203-151-35-243-193-150-95-108-224-249-79-241-146-253-6"};

		private string s0;
		private string s1;
		private string s2;
		private string s3;
		private string sum;
		public static string s="abcdefghjkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ123456789123456789";
		
		public Registration()
		{
			s0="";s1="";s2="";s3="";sum="";
			// Deals the first 56 characters of s round-robin into four groups of 14 by i%4. Then
			// sum joins the groups in order.
			for(int i=0;i<56;i++)
			{
				if(i%4==0) s0+=s[i];
				else if(i%4==1) s1+=s[i];
				else if(i%4==2) s2+=s[i];
				else if(i%4==3) s3+=s[i];
			}
			sum=s0+s1+s2+s3;
		}

		private int Get0To3(string val)
		{
			// Returns the first group containing val. A value found in no group also gives 3.
			if(s0.IndexOf(val) != -1) return 0;
			if(s1.IndexOf(val) != -1) return 1;
			if(s2.IndexOf(val) != -1) return 2;
			return 3;
		}
		private int Get0To9(string val)
		{
			// Position in sum modulo 10. A value not found gives 9.
			int idx = sum.IndexOf(val);
			if(idx>=0 && idx<sum.Length) return idx%10;
			else return 9;
		}
		public string GetHashCode(string akey, bool isRegkey)
		{
			string key=akey;
			if(isRegkey)
			{
				// Keeps positions 0, 2, 4, 6, 7, 9, 11 and 13. A key shorter than 14 throws here,
				// before the try block, so the exception reaches the caller.
				key = akey.Substring(0,1) + akey.Substring(2,1) + akey.Substring(4,1) + akey.Substring(6,2) + akey.Substring(9,1) + akey.Substring(11,1) + akey.Substring(13,1);
			}

			string result = "";
			try
			{
				// Create a HashAlgorithm object for SHA-1 and convert the pattern to an array of bytes
				HashAlgorithm hash = new SHA1CryptoServiceProvider();
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(key);
				bytes = hash.ComputeHash(bytes);

				//Get the Hashcode
				for(int n=0; n<bytes.Length; n++)
				{
					// Bytes are written in decimal without padding and joined by '-', matching the
					// format of uf_codes.
					result += (n==0? "":"-") + bytes[n].ToString();
				}
			}
			catch
			{}
			return result;
		}

		public DateTime GetDate(string regkey)
		{
			DateTime regdate = new DateTime(1970,1,1);
			try
			{
				// Reads the six key positions GetHashCode skips. Keys of other lengths keep the
				// initial regdate.
				if(regkey.Length==14)
				{
					string c0=regkey.Substring(1,1);
					string c1=regkey.Substring(3,1);
					string c2=regkey.Substring(5,1);
					string c3=regkey.Substring(8,1);
					string c4=regkey.Substring(10,1);
					string c5=regkey.Substring(12,1);
					//Year & Month & Day
					int val0 = Get0To3(c0)*10 + Get0To9(c1);
					int val1 = Get0To3(c2)*10 + Get0To9(c3);
					int val2 = Get0To3(c4)*10 + Get0To9(c5);

					regdate = new DateTime(2000+val2, val1, val0);
				}
			}
			catch
			{}
			return regdate;
		}

		public bool ValidRegKey(string regkey)
		{
			
			bool valid=false;
			try
			{
				// A short key throws inside GetHashCode, and the catch here turns that into false.
				string hashCode=GetHashCode(regkey,true);
				valid=MatchHashcode(hashCode);
			}
			catch
			{}
			return valid;
		}

		public bool MatchHashcode(string code)
		{
			// Exact string comparison against each table entry. The empty string from a failed
			// hash never matches.
			for(int i=0; i<uf_codes.Length; i++)
			{
				if(code==uf_codes[i]) return true;
			}
			return false;
		}
	}
}
