// Stand-in for the identity provider, a sign-in service that is not rebuilt here: the
// oauth2-mock-server package serves the OpenID Connect code flow on a loopback port. Every token
// names the subject from settings.json (or the IDP_SUBJECT environment variable), which is an
// employee of the backend stand-in. Its end-session endpoint without a post_logout_redirect_uri
// answers with a plain "Signed out" page.
const http = require('node:http');
const { OAuth2Server } = require('oauth2-mock-server');
const settings = require('./settings.json');

const subject = process.env.IDP_SUBJECT || settings.subject;
const provider = new OAuth2Server();
provider.issuer.url = `http://${settings.host}:${settings.port}`;
provider.service.on('beforeTokenSigning', (token) => { token.payload.sub = subject; });
provider.service.on('beforeUserinfo', (response) => { response.body = { sub: subject, name: subject }; });

provider.issuer.keys.generate('RS256').then(() => {
    http.createServer((request, response) => {
        const url = new URL(request.url, provider.issuer.url);
        if (url.pathname === '/endsession' && !url.searchParams.has('post_logout_redirect_uri')) {
            response.writeHead(200, { 'Content-Type': 'text/plain' });
            response.end('Signed out');
            return;
        }
        provider.service.requestHandler(request, response);
    }).listen(settings.port, settings.host, () => console.log(`Identity provider stand-in on ${provider.issuer.url} for ${subject}`));
});
