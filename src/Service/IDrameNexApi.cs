/*
 * Declares the REST endpoints that Refit implements at runtime. APIService builds the client
 * against its base address, and each attribute gives the path appended to it.
 */
using Refit;
using DrameNex.Models;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using DrameNex.Models.DTOs;

namespace DrameNex.Service
{
    interface IDrameNexApi
    {
        /// <summary>
        /// The token lets APIService cancel the request when its timeout expires.
        /// </summary>
        [Get("/sites")]
        Task<List<Site>> GetSites(CancellationToken cancellationToken);

        [Get("/companies/selectivecollectors")]
        Task<List<CompanyDTO>> GetCompaniesWithSelectiveCollection(CancellationToken cancellationToken);

        [Get("/residues")]
        Task<List<Residue>> GetResidues(CancellationToken cancellationToken);

        /// <summary>
        /// The three user calls each send a UserRegistrationDTO and return a UserLoginReturnDTO.
        /// </summary>
        [Post("/user")]
        Task<UserLoginReturnDTO> CreateOAuthUser(UserRegistrationDTO item);


        [Post("/user/register")]
        Task<UserLoginReturnDTO> CreateUser(UserRegistrationDTO item);

        [Post("/user/login")]
        Task<UserLoginReturnDTO> LoginUser(UserRegistrationDTO item);

        [Post("/user/recoverpassword")]
        Task RecoverPassword(UserRegistrationDTO item);

    }
}
