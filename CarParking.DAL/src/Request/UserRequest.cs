/*
 * Holds filter and profile values for users, extending BaseRequest. UserType defaults to
 * UserTypeEnum.User, Status and RoleId start at 0, and the two DateTime fields start at
 * default(DateTime).
 */
using CarParking.DAL.Enums;
using System;

namespace CarParking.DAL.Request
{
    public class UserRequest:BaseRequest
    {
        public string? UserName { get; set; }
        public string? TrueName { get; set; } 

        public string? Phone { get; set; }

        public int Status { get; set; }
        public int RoleId { get; set; }
        public UserTypeEnum UserType { get; set; }= UserTypeEnum.User;
        public string? CreateUser { get; set; } 
        public DateTime DateCreated { get; set; }
        public string? IpAddress { get; set; }
        public DateTime LoginDate { get; set; }
        public string? Token { get; set; }

    }
}
