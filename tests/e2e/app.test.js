// Starts the app with its start command (identity provider and backend stand-ins included) and
// drives it in headless Chromium: start, sign-in, the session's language and logout.
const { test, before, after } = require('node:test');
const assert = require('node:assert');
const { spawn } = require('node:child_process');
const path = require('node:path');
const { chromium } = require('playwright-core');

const app = 'http://127.0.0.1:5080';
let start, browser, page;
const log = [];

before(async () => {
    start = spawn('./start', { cwd: path.resolve(__dirname, '../..'), detached: true, stdio: ['ignore', 'pipe', 'inherit'] });
    await new Promise((resolve, reject) => {
        start.stdout.on('data', data => data.toString().includes(`Now listening on: ${app}`) && resolve());
        start.on('exit', code => reject(new Error(`./start exited with ${code}`)));
    });
    browser = await chromium.launch({
        executablePath: '/usr/bin/chromium',
        args: ['--no-sandbox', '--disable-gpu', '--disable-quic', '--no-first-run', '--disable-background-networking', '--disable-component-update', '--disable-sync']
    });
    page = await browser.newPage();
    page.on('console', message => log.push(message.text()));
}, { timeout: 600_000 });

after(async () => {
    await browser?.close();
    process.kill(-start.pid, 'SIGTERM');
});

test('start and sign-in: through the identity provider and back to this year\'s documents, in the session\'s language', { timeout: 120_000 }, async () => {
    const addresses = [];
    page.on('request', request => addresses.push(request.url()));
    await page.goto(app + '/');

    await page.waitForURL(`${app}/documents/${new Date().getUTCFullYear()}`, { timeout: 60_000 });
    await page.locator('#payroll-file-grid .table-cell-text-period', { hasText: 'Periode 12' }).waitFor({ timeout: 60_000 });
    assert.ok(addresses.some(address => address.startsWith('http://127.0.0.1:5082/authorize?client_id=employee-dossier&redirect_uri=')));
    assert.ok(addresses.some(address => address.startsWith(`${app}/authentication/login-callback?code=`)));
    assert.strictEqual(log.filter(line => line.includes('Starting web host')).length, 1, 'one start, no reload');
    assert.strictEqual(await page.evaluate(() => window.localStorage['BlazorCulture']), 'nl-NL');
    assert.match(await page.locator('#payroll-file-grid').innerText(), /Salarisspecificatie/);
});

test('logout: to the identity provider\'s end-session endpoint', { timeout: 60_000 }, async () => {
    await page.goto(app + '/Logout');

    await page.waitForURL(/^http:\/\/127\.0\.0\.1:5082\/endsession\?id_token_hint=/, { timeout: 60_000 });
});
