// Prints an HTML file to PDF through the Chrome that HtmlPrint keeps running with remote
// debugging on 127.0.0.1:29222, then lays stationery pages under the pages they name.
//
// node make-pdf.js /in "html" top bottom left right /out "pdf" [/landscape true] /size SIZE
//     [/stationery-first|last|odd|even|all "html" top bottom left right]...
//
// Margins are in millimetres. Prints one line: "PDF saved: <file>" on success, otherwise
// "Error: <reason>" (the caller looks for "error" in the output).

const fs = require('fs');
const { pathToFileURL } = require('url');
const puppeteer = require('puppeteer-core');
const { PDFDocument } = require('pdf-lib');

const DEBUG_URL = 'http://127.0.0.1:29222';

// the caller joins paths with backslashes; only Windows reads them as separators
function fixPath(p) {
	return process.platform === 'win32' ? p : p.replace(/\\/g, '/');
}

function mm(v) {
	const n = parseFloat(String(v).replace(',', '.'));
	if (isNaN(n)) throw new Error('bad margin: ' + v);
	return n + 'mm';
}

// a file followed by its four margins: top bottom left right
function fileAndMargins(argv, i) {
	if (i + 4 >= argv.length) throw new Error('missing arguments after ' + argv[i - 1]);
	return {
		file: fixPath(argv[i]),
		margin: { top: mm(argv[i + 1]), bottom: mm(argv[i + 2]), left: mm(argv[i + 3]), right: mm(argv[i + 4]) }
	};
}

function parseArgs(argv) {
	const opts = { landscape: false, size: 'A4', stationery: [] };
	for (let i = 0; i < argv.length; i++) {
		const name = argv[i];
		if (name === '/in') {
			opts.input = fileAndMargins(argv, i + 1);
			i += 5;
		} else if (name === '/out') {
			opts.out = fixPath(argv[++i]);
		} else if (name === '/landscape') {
			opts.landscape = String(argv[++i]).toLowerCase() === 'true';
		} else if (name === '/size') {
			opts.size = argv[++i];
		} else if (name.startsWith('/stationery-')) {
			const which = name.substring('/stationery-'.length);
			if (['first', 'last', 'odd', 'even', 'all'].indexOf(which) < 0) throw new Error('unknown option ' + name);
			const s = fileAndMargins(argv, i + 1);
			s.which = which;
			opts.stationery.push(s);
			i += 5;
		} else {
			throw new Error('unknown option ' + name);
		}
	}
	if (!opts.input || !opts.out) throw new Error('/in and /out are required');
	return opts;
}

// chrome may still be starting up when the first document is printed
async function connect() {
	let lastError;
	for (let tries = 0; tries < 20; tries++) {
		try {
			return await puppeteer.connect({ browserURL: DEBUG_URL, defaultViewport: null });
		} catch (e) {
			lastError = e;
			await new Promise(r => setTimeout(r, 500));
		}
	}
	throw new Error('cannot connect to chrome at ' + DEBUG_URL + ': ' + lastError.message);
}

async function printPdf(browser, doc, opts) {
	if (!fs.existsSync(doc.file)) throw new Error('file not found: ' + doc.file);
	const page = await browser.newPage();
	try {
		await page.goto(pathToFileURL(doc.file).href, { waitUntil: 'networkidle0', timeout: 60000 });
		return await page.pdf({ format: opts.size, landscape: opts.landscape, margin: doc.margin, printBackground: true, timeout: 60000 });
	} finally {
		await page.close();
	}
}

function pageWanted(which, index, count) {
	switch (which) {
		case 'first': return index === 0;
		case 'last': return index === count - 1;
		case 'odd': return index % 2 === 0;	// pages are numbered from 1
		case 'even': return index % 2 === 1;
		default: return true;
	}
}

// draws the stationery's first page and moves that drawing to the front of the page's
// content, so the printed page lies on top of it; pdf-lib draws every layer of a page into
// the one stream of its own that it added at the page's first drawing
async function layStationery(pdf, stationeryBytes, which) {
	const [background] = await pdf.embedPdf(stationeryBytes, [0]);
	const pages = pdf.getPages();
	pages.forEach((page, index) => {
		if (!pageWanted(which, index, pages.length)) return;
		page.drawPage(background, { x: 0, y: 0, width: page.getWidth(), height: page.getHeight() });
		const contents = page.node.Contents();
		const drawn = page.contentStreamRef;
		contents.remove(contents.indexOf(drawn));
		contents.insert(0, drawn);
	});
}

async function main() {
	const opts = parseArgs(process.argv.slice(2));
	const browser = await connect();
	let bytes;
	try {
		bytes = await printPdf(browser, opts.input, opts);
		if (opts.stationery.length > 0) {
			const pdf = await PDFDocument.load(bytes);
			for (const s of opts.stationery) {
				await layStationery(pdf, await printPdf(browser, s, opts), s.which);
			}
			bytes = await pdf.save();
		}
	} finally {
		await browser.disconnect();
	}
	try {
		fs.writeFileSync(opts.out, bytes);
	} catch (e) {
		throw new Error('unable to save ' + opts.out + ': ' + e.message);
	}
	console.log('PDF saved: ' + opts.out);
}

main().catch(e => {
	console.log('Error: ' + (e && e.message ? e.message : e));
	process.exitCode = 1;
});
